/*
 * Event data linking an issue to a cycle and to the state the issue moves to when it is repeated.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueRepeated;

public class IssueRepeatedV1 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; } = null!;

    public IssueState TargetState { get; protected set; }

    public Id<Issue> IssueId { get; protected set; } = null!;

    protected IssueRepeatedV1() { }

    /// <summary>
    /// The Obsolete attribute directs callers to IssueRepeatedV3, which also carries the occurrence
    /// number, occurrence ID, occurrence date and due dates.
    /// </summary>
    [Obsolete("Use IssueRepeatedV3 instead")]
    public IssueRepeatedV1(Id<Issue> issueId, Id<Cycle> cycleId, IssueState targetState)
    {
        IssueId = issueId;
        CycleId = cycleId;
        TargetState = targetState;
    }
}
