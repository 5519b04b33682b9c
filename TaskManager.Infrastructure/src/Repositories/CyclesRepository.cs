/*
 * Event-sourced repository for Cycle entities, exposed as ICyclesRepository. All loading,
 * upcasting and appending happen in the base class, and the constructor forwards its dependencies
 * to it.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.Issues;
using TaskManager.Domain.Cycles;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class CyclesRepository : EventSourcedEntityRepository<Cycle>, ICyclesRepository
{
    public CyclesRepository(IEventsStream<Cycle> eventsStream, IApplyEventId eventIdApplicator, IMapEventStream<Cycle> cycle, IApplyCorrelationId correlationIdApplicator, IUpcastEvents<Cycle> eventsUpcaster, ILoggerFactory loggerFactory) : base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
    {
    }
}
