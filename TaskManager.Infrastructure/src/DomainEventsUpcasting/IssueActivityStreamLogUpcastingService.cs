/*
 * Turns NewestSeenIssueActivityChangedV1 into IssueActivityStreamLastSeenAtSetV1, a different
 * event type, for the seen-log aggregate; any other event type gets null.
 */
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.IssueActivities.Events;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting
{
    public class IssueActivityStreamLogUpcastingService : EventsUpcastingService<
        IssueActivityStreamSeenLog>
    {
        protected override IReadOnlyCollection<IEvent>? Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator) =>
            @event switch
            {
                NewestSeenIssueActivityChangedV1 newestSeenIssueActivityChanged =>
                Upcast(newestSeenIssueActivityChanged),
                _ => null
            };

        /// <summary>
        /// Event id, stream id, owner user and SeenAt are copied unchanged, and the old event goes
        /// last.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(NewestSeenIssueActivityChangedV1 newestSeenIssueActivityChanged)
            => [
                new IssueActivityStreamLastSeenAtSetV1(newestSeenIssueActivityChanged.Id,
                    newestSeenIssueActivityChanged.ActivityStreamId, newestSeenIssueActivityChanged.OwnerUserId,
                    newestSeenIssueActivityChanged.SeenAt, newestSeenIssueActivityChanged)
            ];
    }
}
