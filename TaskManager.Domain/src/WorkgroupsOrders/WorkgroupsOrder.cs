using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.WorkgroupsOrders.Events;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.WorkgroupsOrders;

/// <summary>
/// Per-user pinning state for a collection of workgroups the user has access to. The aggregate
/// stores only the IDs and pin-time of workgroups the user has chosen to pin.
/// </summary>
public class WorkgroupsOrder : EventSourcedEntity<WorkgroupsOrder>, IAggregateRoot
{
    public override Id<WorkgroupsOrder> Id { get; protected set; }

    public Id<User> OwnerUserId { get; protected set; }

    /// <summary>workgroupId → Pinned-At timestamp.</summary>
    public IDictionary<Id<Workgroup>, DateTime> PinnedWorkgroups { get; protected set; } =
        new Dictionary<Id<Workgroup>, DateTime>();

    /// <summary>
    /// Rebuilds state by replaying stored events; the version supports concurrency checks on
    /// append.
    /// </summary>
    public WorkgroupsOrder(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    public WorkgroupsOrder(Id<WorkgroupsOrder> id, Id<User> ownerUserId)
    {
        // Both IDs must be specified, since every later event copies them from this state.
        Assert.True<ArgumentRequired>(TaskManager.Common.Id.IsSpecified(id), nameof(id));
        Assert.True<ArgumentRequired>(TaskManager.Common.Id.IsSpecified(ownerUserId), nameof(ownerUserId));

        // State is set only through When handlers, so replay and live creation produce the same
        // result.
        Apply(new WorkgroupsOrderCreatedV1(id, ownerUserId));
    }

    public void Pin(Id<Workgroup> workgroupId, DateTime pinnedAt)
    {
        // Pinning an already pinned workgroup records no event and keeps the original pin time.
        if (PinnedWorkgroups.ContainsKey(workgroupId)) return;

        Apply(new WorkgroupPinnedV1(Id, OwnerUserId, workgroupId, pinnedAt));
    }

    /// <summary>Returns true if anything was removed (the workgroup was pinned).</summary>
    public bool Unpin(Id<Workgroup> workgroupId)
    {
        // Unpinning something not pinned records no event, keeping the stream free of no-op
        // entries.
        if (!PinnedWorkgroups.ContainsKey(workgroupId)) return false;

        Apply(new WorkgroupUnpinnedV1(Id, OwnerUserId, workgroupId));
        return true;
    }

    /// <summary>
    /// When handlers must stay free of checks and side effects; they also run during replay of
    /// history.
    /// </summary>
    void When(WorkgroupsOrderCreatedV1 created)
    {
        Id = created.Id;
        OwnerUserId = created.OwnerUserId;
    }

    void When(WorkgroupPinnedV1 pinned)
    {
        // Indexer assignment overwrites rather than throws, so replaying a duplicate pin event is
        // tolerated.
        PinnedWorkgroups[pinned.WorkgroupId] = pinned.PinnedAt;
    }

    void When(WorkgroupUnpinnedV1 unpinned)
    {
        // Removing a missing key is a no-op, so replay tolerates an unpin with no prior pin.
        PinnedWorkgroups.Remove(unpinned.WorkgroupId);
    }
}
