/*
 * Records that a collaborator set a cycle on an issue, with the cycle's next occurrence and an
 * optional new state. It implements IIssueEvent.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueCycleSet;

public class IssueCycleSetV1 : DomainEvent, IIssueEvent
{
    public Id<Users.User> CollaboratorUserId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public Id<Cycle> CycleId { get; protected set; }

    public CycleOccurence NextOccurence { get; protected set; }

    public IssueState? NewState { get; protected set; }

    protected IssueCycleSetV1()
    {
    }

    /// <summary>
    /// Marked obsolete in favour of IssueCycleSetV2. Because newState defaults to null, callers may
    /// omit it, and NewState then stays null.
    /// </summary>
    [Obsolete("Use IssueCycleSetV2 instead")]
    public IssueCycleSetV1(
        Id<Users.User> collaboratorUserId,
        Id<Issue> issueId,
        Id<Cycle> cycleId,
        CycleOccurence nextOccurence,
        IssueState? newState = null
    )
    {
        CollaboratorUserId = collaboratorUserId;
        IssueId = issueId;
        CycleId = cycleId;
        NextOccurence = nextOccurence;
        NewState = newState;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
