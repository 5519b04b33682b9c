/*
 * Event recording that a user pinned a workgroup in their order, with the pin time.
 * WorkgroupsOrder raises it only for workgroups that are not yet pinned. On applying it, the
 * aggregate stores PinnedAt under WorkgroupId.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.WorkgroupsOrders.Events;

public class WorkgroupPinnedV1 : DomainEvent
{
    public Id<WorkgroupsOrder> Id { get; protected set; }
    public Id<User> OwnerUserId { get; protected set; }
    public Id<Workgroup> WorkgroupId { get; protected set; }
    public DateTime PinnedAt { get; protected set; }

    protected WorkgroupPinnedV1()
    {
    }

    public WorkgroupPinnedV1(Id<WorkgroupsOrder> id, Id<User> ownerUserId, Id<Workgroup> workgroupId, DateTime pinnedAt)
    {
        Id = id;
        OwnerUserId = ownerUserId;
        WorkgroupId = workgroupId;
        PinnedAt = pinnedAt;
    }
}
