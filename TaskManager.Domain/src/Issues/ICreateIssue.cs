/*
 * Capabilities bundled for creating an issue: editing, attachments, delegation, cycles, assignee
 * invitations and changing the requester.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICreateIssue : ICanEditIssue, ICanAddAttachment, ICanManageIssueDelegation,
    ICanManageIssueCycle, ICanInviteAssignee, ICanCancelIssueAssigneeInvitation, ICanChangeRequester
{
    Id<User> UserId { get; }
}
