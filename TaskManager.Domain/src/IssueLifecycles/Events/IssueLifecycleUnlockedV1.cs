/*
 * Event recording that a project lock was removed from an issue lifecycle. It names the lifecycle,
 * the issue, the user who unlocked it and the lock that was released.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueLifecycles.Events;

public class IssueLifecycleUnlockedV1: DomainEvent
{
    public Id<IssueLifecycle> Id { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    public Id<User> UnlockedBy { get; protected set; }
    /// <summary>
    /// The released lock is kept so that readers can tell which lock ended, not only that one did.
    /// </summary>
    public ProjectIssueLock Lock { get; protected set; }  = default!;

    protected IssueLifecycleUnlockedV1() { }

    public IssueLifecycleUnlockedV1(Id<IssueLifecycle> id, Id<Issue> issueId, Id<User> unlockedBy, ProjectIssueLock projectLock)
    {
        Id = id;
        IssueId = issueId;
        UnlockedBy = unlockedBy;
        Lock = projectLock;
    }
}
