/*
 * Overdue observer repository that defines nothing beyond its constructor. The constructor
 * forwards the event stream, the event-id and correlation-id applicators and the upcaster to the
 * base event-sourced repository. All reads for IssueOverdueObserver therefore come from that base
 * class.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.Issues;
using TaskManager.Domain.IssueOverdueObservers;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssuesOverdueObserversRepository : EventSourcedEntityRepository<IssueOverdueObserver>, IIssuesOverdueObserversRepository
{
  public IssuesOverdueObserversRepository(
    IEventsStream<IssueOverdueObserver> eventsStream,
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IMapEventStream<IssueOverdueObserver> mapper,
    IUpcastEvents<IssueOverdueObserver> eventsUpcaster,
    ILoggerFactory loggerFactory) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
  }
}
