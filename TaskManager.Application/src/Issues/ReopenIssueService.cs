/*
 * Decides how a reopen request applies. A requester acting on an issue under review declines the
 * review; otherwise the issue's own Reopen is tried, receiving null when the role does not
 * implement ICanEditIssue. Either success adds a matching activity entry and returns true.
 */
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Issues;

namespace TaskManager.Application.Issues;

public class ReopenIssueService: IReopenIssue
{
    public bool TryReopenIssue(IAmIssueCollaborator editorRole, Issue issue, DateTime now, IssueActivityStream activityStream)
    {
        bool reopened = false;

        if (editorRole is IAmIssueRequester requester && issue.State == IssueState.Reviewing)
        {
            issue.DeclineReview(requester);
            activityStream.AddReviewDeclined(requester.UserId, issue.AssigneeId);
            reopened = true;
        }
        else if (issue.Reopen(editorRole as ICanEditIssue))
        {
            activityStream.AddIssueReopened(editorRole.UserId);
            reopened = true;
        }

        return reopened;
    }
}
