/*
 * Event that starts a workgroups order, carrying its id and owner, and marked IInitializeStream.
 * Applying it sets those two properties on the aggregate.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.WorkgroupsOrders.Events;

public class WorkgroupsOrderCreatedV1 : DomainEvent, IInitializeStream
{
    public Id<WorkgroupsOrder> Id { get; protected set; }
    public Id<User> OwnerUserId { get; protected set; }

    protected WorkgroupsOrderCreatedV1()
    {
    }

    public WorkgroupsOrderCreatedV1(Id<WorkgroupsOrder> id, Id<User> ownerUserId)
    {
        Id = id;
        OwnerUserId = ownerUserId;
    }
}
