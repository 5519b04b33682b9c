/*
 * A domain event recording that a tracker removed an issue from a lifecycle stage, carrying the
 * tracker id, owner, issue and that stage. Its state is set only through protected members, and it
 * is marked obsolete.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuesLifecycleExpiredTrackers.Events.IssueRemovedFromStage;

[Obsolete("Left for backward compatibility")]
public class IssueRemovedFromStageV1 : DomainEvent
{
    public Id<IssuesLifecycleExpiredTracker> Id { get; protected set; } = default!;
    public Id<User> OwnerId { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    public IssueLifecycleStage RemovedFromStage { get; protected set; } = default!;
    /// <summary>
    /// With only a protected constructor, instances can only be created by derived types or by code
    /// that bypasses accessibility, such as reflection.
    /// </summary>
    protected IssueRemovedFromStageV1() { }
}
