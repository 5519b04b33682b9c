/*
 * Requester role built from eleven capabilities, including delegation, cycle management,
 * resolving, declining review, project belonging and changing the requester.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface IAmIssueRequester : IAmIssueCollaborator, ICanEditIssue, ICanAddAttachment, ICanManageIssueCycle,
    ICanManageIssueDelegation, ICanInviteAssignee, ICanCancelIssueAssigneeInvitation, ICanResolveIssue,
    ICanDeclineReview, ICanManageProjectBelonging, ICanChangeRequester
{
    Id<User> UserId { get; }
}
