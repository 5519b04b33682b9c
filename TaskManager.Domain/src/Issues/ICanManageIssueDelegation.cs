/*
 * Delegation capability, extending editing, cycle management, and inviting or cancelling assignee
 * invitations.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICanManageIssueDelegation : ICanEditIssue, ICanManageIssueCycle, ICanInviteAssignee, ICanCancelIssueAssigneeInvitation
{
    public Id<User> UserId { get; }
}
