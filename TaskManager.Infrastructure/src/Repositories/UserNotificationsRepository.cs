/*
 * User notification repository that only forwards its dependencies to the base event-sourced
 * repository. The base receives the event-id and correlation-id applicators, the event stream and
 * the upcaster, and its members serve IUserNotificationsRepository.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.UserNotifications;
using TaskManager.Domain.Notifications;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class UserNotificationsRepository : EventSourcedEntityRepository<UserNotification>, IUserNotificationsRepository
{
  public UserNotificationsRepository(
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IMapEventStream<UserNotification> mapper,
    IEventsStream<UserNotification> eventsStream,
    IUpcastEvents<UserNotification> eventsUpcaster,
    ILoggerFactory loggerFactory) : base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
  }
}
