/*
 * Watcher management capability, which extends issue editing.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface ICanManageIssueWatchers : ICanEditIssue
{
    public Id<User> UserId { get; }
}
