using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Inbox;

/// <summary>
/// One row per notification of an issue that the user has not seen yet, keyed by the
/// notification id.
/// </summary>
public class NewActivityBoxItemView : IUserScopedView
{
    public string ViewId => NotificationId;
    public string NotificationId { get; set; }
    public string Category { get; set; }
    public string Subcategory { get; set; }
    public string IssueId { get; set; }
    public string OwnerUserId { get; set; }
    public DateTime CreatedAt { get; set; }
    public Dictionary<string, object> Data { get; set; } = new Dictionary<string, object>();

    public long Version { get; set; }
    public string RelatedIssueId => IssueId;
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
}
