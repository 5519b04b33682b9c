namespace TaskManager.ReadModel.Issues.Views;

/// <summary>
/// Lifecycle state of an issue.
/// </summary>
public enum IssueState
{
    Pending,
    Open,
    Rejected,
    InReview,
    Resolved,
    /// <summary>
    /// Never stored: <see cref="IssueDetailsView.IssueState"/> reads it for a deleted issue.
    /// </summary>
    Deleted
}
