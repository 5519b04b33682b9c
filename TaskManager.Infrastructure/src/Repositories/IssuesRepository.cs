/*
 * Issue repository with no code of its own. The constructor hands the event stream, both
 * applicators and the upcaster to EventSourcedEntityRepository, whose members serve
 * IIssuesRepository.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.Issues;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssuesRepository : EventSourcedEntityRepository<Issue>, IIssuesRepository
{
  public IssuesRepository(
    IEventsStream<Issue> eventsStream,
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IMapEventStream<Issue> mapper,
    IUpcastEvents<Issue> eventsUpcaster,
    ILoggerFactory loggerFactory) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
  }
}
