/*
 * Event that records a cycle being created for an issue, holding the cycle id, the owner's user id
 * and the issue id. It is marked with IInitializeStream.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles.Events.CycleCreated;

public class CycleCreatedV1 : DomainEvent, IInitializeStream
{
    public Id<Cycle> CycleId { get; protected set; }
    public Id<User> OwnerUserId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// Protected, so outside code must pass all three ids to the public constructor.
    /// </summary>
    protected CycleCreatedV1() { }

    public CycleCreatedV1(Id<Cycle> cycleId, Id<User> ownerUserId, Id<Issue> issueId)
    {
        CycleId = cycleId;
        OwnerUserId = ownerUserId;
        IssueId = issueId;
    }
}
