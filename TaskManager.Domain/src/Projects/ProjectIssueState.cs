/*
 * Lists the states a project issue can be in: open, in review, resolved.
 */
namespace TaskManager.Domain.Projects {
    public enum ProjectIssueState {
        Open,
        InReview,
        Resolved
    }
}
