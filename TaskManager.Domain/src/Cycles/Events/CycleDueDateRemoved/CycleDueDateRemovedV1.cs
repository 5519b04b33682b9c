/*
 * Event that records a cycle's due date being removed, holding the cycle id, the issue id and the
 * acting collaborator's user id.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles.Events.CycleDueDateRemoved;

public class CycleDueDateRemovedV1 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> CollaboratorId { get; protected set; }

    protected CycleDueDateRemovedV1() { }

    /// <summary>
    /// The Obsolete attribute has no message, so the compiler gives a generic warning wherever this
    /// constructor is called.
    /// </summary>
    [Obsolete]
    public CycleDueDateRemovedV1(Id<Cycle> cycleId, Id<Issue> issueId, Id<User> collaboratorId)
    {
        CycleId = cycleId;
        IssueId = issueId;
        CollaboratorId = collaboratorId;
    }
}
