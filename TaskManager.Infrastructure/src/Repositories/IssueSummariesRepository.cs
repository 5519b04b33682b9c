/*
 * Issue summary repository with no members of its own. The constructor only forwards the event
 * stream, the event-id and correlation-id applicators and the upcaster to the base event-sourced
 * repository.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.IssueSummaries;
using TaskManager.Domain.IssueSummaries;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssueSummariesRepository : EventSourcedEntityRepository<IssueSummary>, IIssueSummariesRepository
{
  /// <summary>
  /// Arguments arrive in a different order from the base call, which takes the two applicators
  /// first and the event stream third.
  /// </summary>
  public IssueSummariesRepository(
    IEventsStream<IssueSummary> eventsStream,
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IMapEventStream<IssueSummary> mapper,
    IUpcastEvents<IssueSummary> eventsUpcaster,
    ILoggerFactory loggerFactory) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
  }
}
