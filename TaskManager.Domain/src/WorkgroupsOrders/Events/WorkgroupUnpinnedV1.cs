/*
 * Event recording that a workgroup was unpinned. WorkgroupsOrder raises it only when the workgroup
 * is currently pinned, and on applying it removes that entry from its pinned map.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.WorkgroupsOrders.Events;

public class WorkgroupUnpinnedV1 : DomainEvent
{
    public Id<WorkgroupsOrder> Id { get; protected set; }
    public Id<User> OwnerUserId { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }

    protected WorkgroupUnpinnedV1()
    {
    }

    public WorkgroupUnpinnedV1(Id<WorkgroupsOrder> id, Id<User> ownerUserId, Id<Workgroup> workgroupId)
    {
        Id = id;
        OwnerUserId = ownerUserId;
        WorkgroupId = workgroupId;
    }
}
