using TaskManager.ReadModel.Issues.Queryable.Data;

namespace TaskManager.ReadModel.Inbox.Queryable.Data;

/// <summary>
/// An inbox item with the related data of its issue, as the inbox mapper reads it.
/// </summary>
internal class InboxItemWithIssueData
{
    public string InboxItemId { get; set; }
    public string Category { get; set; }
    public string Subcategory { get; set; }
    public DateTime CreatedAt { get; set; }
    public Dictionary<string, object> Data { get; set; }
    public IEnumerable<IssueRelatedData> IssuesRelatedData { get; set; }
}
