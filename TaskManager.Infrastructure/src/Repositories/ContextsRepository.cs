/*
 * Gives Context entities the shared event-sourced load and save behaviour. The constructor only
 * forwards the stream, the applicators, the upcaster and the logger factory to the base class.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.Contexts;
using TaskManager.Domain.Contexts;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class ContextsRepository :
    EventSourcedEntityRepository<Context>,
    IContextsRepository
{
    public ContextsRepository(IEventsStream<Context> eventsStream, IApplyEventId eventIdApplicator, IMapEventStream<Context> mapper, IApplyCorrelationId correlationIdApplicator, IUpcastEvents<Context> eventsUpcaster, ILoggerFactory loggerFactory) : base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
    {
    }
}
