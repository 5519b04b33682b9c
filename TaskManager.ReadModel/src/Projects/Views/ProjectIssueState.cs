/*
 * A narrower state set than IssueState: only Open, InReview and Resolved.
 */
namespace TaskManager.ReadModel.Projects.Views;

public enum ProjectIssueState
{
    Open,
    InReview,
    Resolved,
}
