/*
 * Assignee role built from eight capability interfaces, among them editing, withdrawing review,
 * activating after a delay and managing watchers.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface IAmIssueAssignee : ICanMoveIssueToReview, ICanEditIssue, ICanAddAttachment,
    ICanWithdrawReview, IAmIssueCollaborator, ICanActivateAfterDelay, ICanManageIssueWatchers, ICanChangeHelpRequest
{
    Id<User> UserId { get; }
}
