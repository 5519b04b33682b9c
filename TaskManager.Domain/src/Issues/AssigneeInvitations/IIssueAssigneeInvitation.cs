/*
 * Read view of an assignee invitation. The designated acceptor and accepted user ids are nullable
 * and kept apart from the inviter id and the acceptance flag.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.AssigneeInvitations;

public interface IIssueAssigneeInvitation
{
    Id<IssueAssigneeInvitation> Id { get; }
    Id<User>? DesignatedAcceptorUserId { get; }
    Id<User>? AcceptedUserId { get; }
    Id<User> InviterId { get; }
    bool IsAccepted { get; }
}
