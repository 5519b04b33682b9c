namespace TaskManager.ReadModel.Issues.Views;

using TaskManager.Common.ReadModel;

/// <summary>
/// One issue's position within a named list; IssuesOrderByListQuery filters these rows by ListName
/// and maps IssueId and SortOrder.
/// </summary>
public class IssueOrderListItemView : IUserScopedView, IEventsBasedView
{
    public string Id { get; set; }
    public string ListName { get; set; }
    public string IssueId { get; set; }

    public int SortOrder { get; set; }
        
    /// <summary>
    /// The identity is Id rather than IssueId, so one issue can appear in several lists as separate
    /// rows.
    /// </summary>
    public string ViewId => Id;

    public long Version { get; set; }
    public string RelatedIssueId => IssueId;
    /// <summary>
    /// Getter-only and never assigned, so these stay null.
    /// </summary>
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName => ListName;
    public string RelatedInboxItemId { get; }
    public string OwnerUserId { get; set; }
}
