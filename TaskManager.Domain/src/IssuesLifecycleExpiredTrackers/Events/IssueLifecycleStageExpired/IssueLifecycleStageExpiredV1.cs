/*
 * A domain event recording that a tracker saw an issue's lifecycle stage expire. It carries the
 * owner, the issue, the expired stage, an optional new stage and the expiry time. Only protected
 * constructors and setters exist, and the Obsolete attribute makes any reference to the type raise
 * a compiler warning.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuesLifecycleExpiredTrackers.Events.IssueLifecycleStageExpired;

[Obsolete("Left for backward compatibility")]
public class IssueLifecycleStageExpiredV1 : DomainEvent
{
    public Id<IssuesLifecycleExpiredTracker> Id { get; protected set; } = default!;
    public Id<User> OwnerId { get; protected set; } = default!;
    public Id<Issue> IssueId { get; protected set; } = default!;
    public IssueLifecycleStage ExpiredStage { get; protected set; } = default!;
    public IssueLifecycleStage? NewStage { get; protected set; } = default!;
    public DateTime ExpiredDate { get; protected set; }

    protected IssueLifecycleStageExpiredV1() { }
}
