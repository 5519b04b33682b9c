/*
 * Event-sourced repository for workgroup contexts that finds the live contexts of one workgroup by
 * filtering all stored contexts.
 */
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Common;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories
{
    public class WorkgroupContextsRepository : EventSourcedEntityRepository<WorkgroupContext>, IWorkgroupContextsRepository
    {
        public WorkgroupContextsRepository(IEventsStream<WorkgroupContext> eventsStream, IApplyEventId eventIdApplicator,
                                              IMapEventStream<WorkgroupContext> mapper, IApplyCorrelationId correlationIdApplicator,
                                              IUpcastEvents<WorkgroupContext> eventsUpcaster, ILoggerFactory loggerFactory) : 
            base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
        {
        }

        /// <summary>
        /// Loads every context through GetAll and filters them in memory. Deleted contexts are
        /// excluded, and the Where is evaluated lazily when the result is enumerated.
        /// </summary>
        public IEnumerable<WorkgroupContext> GetByWorkgroupId(Id<Workgroup> workgroupId) => 
            GetAll().Where(c => c.WorkgroupId == workgroupId && c.IsDeleted == false);
    }
}
