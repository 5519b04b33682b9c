/*
 * Capability carrying the id of a user who may cancel an assignee invitation.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.AssigneeInvitations;

public interface ICanCancelIssueAssigneeInvitation
{
    Id<User> UserId { get; }
}
