/*
 * A second repository over IssuesList that adds no lookups and implements no application
 * interface. It exposes only what the base event-sourced repository offers. Name-based access to
 * IssuesList is provided by IssuesListRepository.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.Issues;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssuesListsRepository : EventSourcedEntityRepository<IssuesList>
{
  public IssuesListsRepository(
    IEventsStream<IssuesList> eventsStream,
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IMapEventStream<IssuesList> mapper,
    IUpcastEvents<IssuesList> eventsUpcaster,
    ILoggerFactory loggerFactory) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
  }
}
