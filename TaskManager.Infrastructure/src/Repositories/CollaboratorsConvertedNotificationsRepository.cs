/*
 * Stores and loads CollaboratorConvertedNotification entities through the generic event-sourced
 * repository and adds no behaviour of its own. The constructor passes its event-id and
 * correlation-id applicators, stream, upcaster and logger factory to the base class, which does
 * all of the loading and saving.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.UserNotifications.CollaboratorConverted;
using TaskManager.Domain.Notifications;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class CollaboratorsConvertedNotificationsRepository :
    EventSourcedEntityRepository<CollaboratorConvertedNotification>,
    ICollaboratorConvertedNotificationsRepository
{
    public CollaboratorsConvertedNotificationsRepository(
        IApplyEventId eventIdApplicator,
        IApplyCorrelationId correlationIdApplicator,
        IMapEventStream<CollaboratorConvertedNotification> mapper,
        IEventsStream<CollaboratorConvertedNotification> eventsStream,
        IUpcastEvents<CollaboratorConvertedNotification> eventsUpcaster,
        ILoggerFactory loggerFactory) : base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
    {
    }
}
