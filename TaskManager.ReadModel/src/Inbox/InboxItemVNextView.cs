/*
 * Holds one user-owned inbox item in the read model, tagged by category and subcategory and
 * carrying a free-form Data dictionary. Touch raises Version by one, and the related-issue and
 * related-inbox-item links read straight through IssueId and InboxItemId.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Inbox;

public class InboxItemVNextView : IUserScopedView
{
    public InboxItemVNextView() => Data = new Dictionary<string, object>();

    /// <summary>
    /// Unlike the parameterless constructor, this one leaves Data null.
    /// </summary>
    public InboxItemVNextView(DateTime createdAt) => CreatedAt = createdAt;

    public string ViewId { get; set; }
    public string Category { get; set; }
    public string Subcategory { get; set; }
    public string IssueId { get; set; }
    public string OwnerUserId { get; set; }
    public DateTime CreatedAt { get; set; }
    
    public long Version { get; set; }
    public string RelatedIssueId => IssueId;
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId => InboxItemId;

    public Dictionary<string, object> Data { get; set; }
    public string InboxItemId { get; set; }

    public override string ToString() => $"{ViewId}|{Category}|{Subcategory}";
    public void Touch() => Version++;
}
