/*
 * Records who locked an issue, when, and under which project lock if any; the values are set only
 * by a constructor.
 */
using TaskManager.Common;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public class IssueLockData
{
    public Id<User>? LockedBy { get; protected set; }
    public DateTime? LockedAt { get; protected set; }

    public ProjectIssueLock? ProjectIssueLock { get; protected set; }

    /// <summary>
    /// Leaves every property null; only derived types can call it.
    /// </summary>
    protected IssueLockData()
    {
    }

    public IssueLockData(ProjectIssueLock? projectIssueLock, Id<User> lockedBy, DateTime? lockedAt)
    {
        ProjectIssueLock = projectIssueLock;
        LockedBy = lockedBy;
        LockedAt = lockedAt;
    }
}
