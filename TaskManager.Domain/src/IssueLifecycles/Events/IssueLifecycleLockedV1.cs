/*
 * Event recording that a project lock was placed on an issue lifecycle. It carries the lifecycle
 * and issue ids, the user who locked it, and the lock itself. Each property is set once, in the
 * public constructor.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueLifecycles.Events;

public class IssueLifecycleLockedV1: DomainEvent
{
    public Id<IssueLifecycle> Id { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    public Id<User> LockedBy { get; protected set; }
    public ProjectIssueLock Lock { get; protected set; }  = default!;

    /// <summary>
    /// The protected parameterless constructor leaves every property at its default.
    /// </summary>
    protected IssueLifecycleLockedV1() { }

    public IssueLifecycleLockedV1(Id<IssueLifecycle> id, Id<Issue> issueId, Id<User> lockedBy, ProjectIssueLock projectIssueLock)
    {
        Id = id;
        IssueId = issueId;
        LockedBy = lockedBy;
        Lock = projectIssueLock;
    }
}
