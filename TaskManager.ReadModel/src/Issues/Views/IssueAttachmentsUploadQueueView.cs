namespace TaskManager.ReadModel.Issues.Views;

using TaskManager.Common.ReadModel;

/// <summary>
/// Entry for an attachment waiting to be processed; it implements IUserScopedView but not
/// IEventsBasedView.
/// </summary>
public class IssueAttachmentsUploadQueueView : IUserScopedView
{
    public string ViewId => AttachmentId;
    /// <summary>
    /// Protected setters let only this class or a subclass assign these, while Version,
    /// OwnerUserId, Extension and Size stay public.
    /// </summary>
    public string AttachmentId { get; protected set; }
    public string IssueId { get; protected set; }
    public string IssueCreatorId { get; protected set; }
    public string Name { get; protected set; }
    public bool IsThumbnailAvailable { get; protected set; }
    /// <summary>
    /// Null while the entry has no processing time recorded.
    /// </summary>
    public DateTime? ProcessedAt { get; protected set; }
    public long Version { get; set; }
    public string OwnerUserId { get; set; }
    public string Extension { get; set; }
    public long? Size { get; set; }
    public string RelatedIssueId => IssueId;
    /// <summary>
    /// Getter-only and never assigned, so these stay null; only RelatedIssueId follows IssueId.
    /// </summary>
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }

    public IssueAttachmentsUploadQueueView()
    { }
}
