namespace TaskManager.ReadModel.Issues.Views;

using System;
using TaskManager.Common.ReadModel;

/// <summary>
/// Describes one file attached to an issue: its author, name, extension, size and upload and
/// thumbnail status.
/// </summary>
public class IssueAttachmentView : IUserScopedView, IEventsBasedView
{
    public long Id { get; set; }
    public string IssueId { get; set; }
    public string IssueOwnerId { get; set; }
    public string AuthorUserId { get; set; }
    public string Name { get; set; }
    public bool ThumbnailAvailable { get; set; }
        
    /// <summary>
    /// The numeric Id is turned into text for the identity, e.g. 42 becomes "42".
    /// </summary>
    public string ViewId => Id.ToString();

    public long Version { get; set; }
    public string OwnerUserId { get; set; }
    public string Extension { get; set; }
    /// <summary>
    /// Null when the size is not known.
    /// </summary>
    public long? Size { get; set; }
    public bool Uploaded { get; set; }
    public string RelatedIssueId => IssueId;
    /// <summary>
    /// The related user is the author, not IssueOwnerId or OwnerUserId.
    /// </summary>
    public string RelatedUserId => AuthorUserId;
    /// <summary>
    /// Getter-only and never assigned, so these stay null.
    /// </summary>
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
