/*
 * Event-sourced repository for workgroups that uses the base repository behaviour unchanged.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.Workgroups;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories
{
    public class WorkgroupsRepository : EventSourcedEntityRepository<Workgroup>, IWorkgroupsRepository
    {
        /// <summary>
        /// Only passes the event id and correlation id applicators, the events stream, the upcaster
        /// and the logger factory through to the base constructor.
        /// </summary>
        public WorkgroupsRepository(IEventsStream<Workgroup> eventsStream, IApplyEventId eventIdApplicator,
                                    IApplyCorrelationId correlationIdApplicator, IMapEventStream<Workgroup> mapper,
                                    IUpcastEvents<Workgroup> eventsUpcaster, ILoggerFactory loggerFactory) : 
            base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
        {
        }
    }
}
