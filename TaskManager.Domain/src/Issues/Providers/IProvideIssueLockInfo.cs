/*
 * Exposes whether an issue is locked, and its optional project lock.
 */
using TaskManager.Domain.Projects;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueLockInfo
{
    bool IsLocked { get; }
    ProjectIssueLock? ProjectLock { get; }
}
