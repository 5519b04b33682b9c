/*
 * Capability carrying the id of a user who may resolve an issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICanResolveIssue
{
    Id<User> UserId { get; }
}
