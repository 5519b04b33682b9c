/*
 * Capability carrying the id of a user who may invite an assignee.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICanInviteAssignee
{
    Id<User> UserId { get; }
}
