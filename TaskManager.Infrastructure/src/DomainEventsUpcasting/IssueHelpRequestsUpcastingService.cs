/*
 * Rewrites older issue help-request events into their newer versions, one event for one event,
 * copying the editor, issue and requester ids each one holds. The override matches the event's
 * concrete type; any other type gets null. Both cancellation versions end up as
 * IssueHelpRequestCancelledV3. The creation event types are written with full namespaces, and the
 * overload for them has to match the same type.
 */
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpProvided;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequested;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestCancelled;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting
{
    public class IssueHelpRequestsUpcastingService : EventsUpcastingService<
        IssueHelpRequests>
    {
        protected override IReadOnlyCollection<IEvent>? Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator) =>
            @event switch
            {
                Domain.IssueHelpRequests.Events.IssueHelpRequestsCreated.IssueHelpRequestsCreatedV1 created =>
                Upcast(created),
                IssueHelpProvidedV1 provided => Upcast(provided),
                IssueHelpRequestedV1 requested => Upcast(requested),
                IssueHelpRequestCancelledV1 cancelled => Upcast(cancelled),
                IssueHelpRequestCancelledV2 cancelled => Upcast(cancelled),
                _ => null
            };

        /// <summary>
        /// Editor, issue and requester ids are copied into V2 and the old event is passed last.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(IssueHelpRequestedV1 v1) =>
            [
                new IssueHelpRequestedV2(v1.EditorId, v1.IssueId, v1.RequesterId, v1)
            ];

        /// <summary>
        /// Only editor and issue ids are carried into V2.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(IssueHelpProvidedV1 v1) =>
        [
            new IssueHelpProvidedV2(v1.EditorId, v1.IssueId, v1)
        ];

        /// <summary>
        /// Aggregate id and issue id are copied into the V2 creation event.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(Domain.IssueHelpRequests.Events.IssueHelpRequestsCreated.IssueHelpRequestsCreatedV1 v1) =>
            [
                new Domain.IssueHelpRequests.Events.IssueHelpRequestsCreated.IssueHelpRequestsCreatedV2(v1.Id, v1.IssueId, v1)
            ];

        /// <summary>
        /// Cancellation V1 goes straight to V3 with editor and issue ids, with no V2 in between.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(IssueHelpRequestCancelledV1 v1) =>
            [
                new IssueHelpRequestCancelledV3(v1.EditorId, v1.IssueId, v1)
            ];

        /// <summary>
        /// V2 maps to V3 with the same two ids as V1, so both older versions give the same shape.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(IssueHelpRequestCancelledV2 v2) =>
            [
                new IssueHelpRequestCancelledV3(v2.EditorId, v2.IssueId, v2)
            ];
    }
}
