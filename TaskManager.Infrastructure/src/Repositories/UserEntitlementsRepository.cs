/*
 * User entitlements repository that implements no application interface and declares no lookups.
 * Its constructor passes the two applicators, the event stream and the upcaster to the base
 * repository.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Domain.Entitlements;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class UserEntitlementsRepository : EventSourcedEntityRepository<UserEntitlements>
{
  public UserEntitlementsRepository(
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IEventsStream<UserEntitlements> eventsStream,
    IUpcastEvents<UserEntitlements> eventsUpcaster,
    ILoggerFactory loggerFactory) : base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
  }
}
