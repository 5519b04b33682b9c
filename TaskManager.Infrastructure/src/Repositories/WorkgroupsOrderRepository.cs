/*
 * Event-sourced repository for workgroup orders, looked up under an id from the injected
 * generator. One lookup returns whatever GetById yields. The other creates a new order for the
 * given owner when nothing is stored.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.WorkgroupsOrders;
using TaskManager.Common;
using TaskManager.Domain.WorkgroupsOrders;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories
{
    public class WorkgroupsOrderRepository : EventSourcedEntityRepository<WorkgroupsOrder>, IWorkgroupsOrderRepository
    {
        private readonly IGenerateWorkgroupsOrderId _idGenerator;

        public WorkgroupsOrderRepository(IEventsStream<WorkgroupsOrder> eventsStream, IGenerateWorkgroupsOrderId idGenerator,
                                         IApplyEventId eventIdApplicator, IApplyCorrelationId correlationIdApplicator,
                                         IMapEventStream<WorkgroupsOrder> mapper, IUpcastEvents<WorkgroupsOrder> upcaster,
                                         ILoggerFactory loggerFactory) :
            base(eventIdApplicator, correlationIdApplicator, eventsStream, upcaster, loggerFactory) => _idGenerator = idGenerator;

        /// <summary>
        /// Creates nothing; the result is exactly what GetById returns for the generated id.
        /// </summary>
        public WorkgroupsOrder GetForOwner(Id<User> ownerUserId) => GetById(_idGenerator.GenerateForOwner());

        public WorkgroupsOrder GetOrCreateForOwner(Id<User> ownerUserId)
        {
            var workgroupsOrderId = _idGenerator.GenerateForOwner();
            // Only a newly created order takes ownerUserId as its owner. The new order is not
            // persisted here.
            return GetById(workgroupsOrderId) ?? new WorkgroupsOrder(workgroupsOrderId, ownerUserId);
        }
    }
}
