/*
 * An event-sourced aggregate that tracks when one user last saw one activity stream. A new log is
 * started by applying IssueActivityStreamSeenLogCreatedV1, and an existing one is rebuilt from
 * stored events through the base constructor. In the shown class, state is assigned only in the
 * When handlers.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueActivities.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.IssueActivities;

public sealed class IssueActivityStreamSeenLog : EventSourcedEntity<IssueActivityStreamSeenLog>, IAggregateRoot
{
    public override Id<IssueActivityStreamSeenLog> Id { get; protected set; }
    Id<IssueActivityStream> ActivityStreamId { get; set; }
    Id<User> OwnerUserId { get; set; }
    /// <summary>
    /// Null until the first last-seen event has been handled; SetLastSeenDate treats null as "never
    /// seen".
    /// </summary>
    DateTime? LastSeenAt { get; set; }

    public IssueActivityStreamSeenLog(Id<IssueActivityStreamSeenLog> id, Id<IssueActivityStream> activityStreamId,
        Id<User> ownerUserId)
    {
        Apply(new IssueActivityStreamSeenLogCreatedV1(id, activityStreamId, ownerUserId));
    }

    public IssueActivityStreamSeenLog(IEnumerable<IEvent> domainEvents, int streamVersion) :
        base(domainEvents, streamVersion)
    {
    }

    void When(IssueActivityStreamSeenLogCreatedV1 @event)
    {
        Id = @event.Id;
        ActivityStreamId = @event.ActivityStreamId;
        OwnerUserId = @event.OwnerUserId;
    }

    public void SetLastSeenDate(DateTime seenAt)
    {
        // The seen time only moves forward. With LastSeenAt at 10:00, a seenAt of 09:00 or 10:00
        // raises no event, while 11:00 raises one. When LastSeenAt is null, any seenAt raises an
        // event.
        if (LastSeenAt is null || seenAt > LastSeenAt.Value)
            Apply(new IssueActivityStreamLastSeenAtSetV1(Id, ActivityStreamId, OwnerUserId, seenAt));
    }

    void When(IssueActivityStreamLastSeenAtSetV1 @event)
    {
        LastSeenAt = @event.SeenAt;
    }
}
