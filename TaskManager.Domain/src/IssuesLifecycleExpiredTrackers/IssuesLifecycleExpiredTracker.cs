/*
 * Retired aggregate whose When handlers all have empty bodies, so replaying any of these event
 * types leaves the tracker unchanged. Id is never assigned in this class. It offers no commands,
 * and its only declared constructor takes no arguments and applies no events.
 */
using TaskManager.Common;
using TaskManager.Domain.IssuesLifecycleExpiredTrackers.Events;
using TaskManager.Domain.IssuesLifecycleExpiredTrackers.Events.IssuesLifecycleExpiredTrackerCreated;
using TaskManager.Domain.IssuesLifecycleExpiredTrackers.Events.IssueLifecycleStageExpired;
using TaskManager.Domain.IssuesLifecycleExpiredTrackers.Events.IssueRemovedFromStage;
using TaskManager.Domain.IssuesLifecycleExpiredTrackers.Events.StageExpirationAcknowledged;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.IssuesLifecycleExpiredTrackers;

[Obsolete("Left for backward compatibility")]
public class IssuesLifecycleExpiredTracker : EventSourcedEntity<IssuesLifecycleExpiredTracker>, IAggregateRoot
{
    public override Id<IssuesLifecycleExpiredTracker> Id { get; protected set; }

    private void When(IssuesLifecycleExpiredTrackerCreatedV1 @event) { }

    private void When(IssueLifecycleStageExpiredV1 @event) { }

    private void When(IssueRemovedFromStageV1 @event) { }

    private void When(StageExpirationAcknowledgedV1 @event) { }

    private void When(IssuesExpiredToStageAcknowledgedV1 @event) { }
    
    private void When(IssueNotificationsRemovedV1 @event)
    {
    }

    public IssuesLifecycleExpiredTracker() { }
}
