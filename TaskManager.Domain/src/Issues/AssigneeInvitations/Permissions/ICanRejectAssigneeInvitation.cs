/*
 * Capability carrying the id of a user who may reject an assignee invitation.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.AssigneeInvitations.Permissions;

public interface ICanRejectAssigneeInvitation
{
    Id<User> UserId { get; }
}
