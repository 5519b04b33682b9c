/*
 * Capability carrying the id of a user allowed to activate a delayed issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICanActivateAfterDelay
{
    Id<User> UserId { get; }
}
