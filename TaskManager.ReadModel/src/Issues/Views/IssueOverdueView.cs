namespace TaskManager.ReadModel.Issues.Views;

using System;
using TaskManager.Common.ReadModel;

/// <summary>
/// Tracks an issue's due date and the last due date found overdue, for one owning user.
/// </summary>
public class IssueOverdueView : IUserScopedView, IEventsBasedView
{
    public IssueOverdueView()
    { }

    public string OwnerUserId { get; set; }
    public string IssueId { get; set; }
    /// <summary>
    /// Deletion and state are stored separately here, whereas IssueDetailsView derives IssueState
    /// from them.
    /// </summary>
    public bool IsDeleted { get; set; }
    public IssueState IssueState { get; set; }
    public DateTime? DueDate { get; set; }
    /// <summary>
    /// Null until an overdue due date has been recorded.
    /// </summary>
    public DateTime? LastOverdueDueDate { get; set; }
    public long Version { get; set; }
        
    public string RelatedIssueId => IssueId;
    /// <summary>
    /// Getter-only and never assigned, so these stay null; only RelatedIssueId follows IssueId.
    /// </summary>
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
    public string ViewId => IssueId;
}
