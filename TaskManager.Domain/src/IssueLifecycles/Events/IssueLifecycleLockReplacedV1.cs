/*
 * Event recording that an issue lifecycle's project lock was replaced. It carries the lifecycle
 * and issue ids, the user who replaced the lock, and both the previous and the new lock. Unlike
 * the locked and unlocked events, it keeps both locks, so a reader can tell what was swapped out.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueLifecycles.Events;

public class IssueLifecycleLockReplacedV1: DomainEvent
{
    public Id<IssueLifecycle> Id { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    public Id<User> ReplacedBy { get; protected set; }
    public ProjectIssueLock PreviousLock { get; protected set; } = default!;
    public ProjectIssueLock CurrentLock { get; protected set; } = default!;

    /// <summary>
    /// The protected parameterless constructor leaves the locks unset; only the public constructor
    /// fills every property.
    /// </summary>
    protected IssueLifecycleLockReplacedV1() { }

    public IssueLifecycleLockReplacedV1(
        Id<IssueLifecycle> id,
        Id<Issue> issueId,
        Id<User> replacedBy,
        ProjectIssueLock previousLock,
        ProjectIssueLock currentLock
    )
    {
        Id = id;
        IssueId = issueId;
        ReplacedBy = replacedBy;
        PreviousLock = previousLock;
        CurrentLock = currentLock;
    }
}
