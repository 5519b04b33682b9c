/*
 * Records that a collaborator removed a cycle from an issue, holding only the three ids. The whole
 * class is marked obsolete in favour of IssueCycleRemovedV3, and it implements no interface beyond
 * DomainEvent.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueCycleRemoved;

[Obsolete("Use IssueCycleRemovedV3 instead")]
public class IssueCycleRemovedV1 : DomainEvent
{
    public Id<Users.User> CollaboratorUserId { get; protected set; }

    public Id<Issue> IssueId { get; protected set; }

    public Id<Cycle> CycleId { get; protected set; }

    protected IssueCycleRemovedV1()
    {
    }

    public IssueCycleRemovedV1(
        Id<Users.User> collaboratorUserId,
        Id<Issue> issueId,
        Id<Cycle> cycleId
    )
    {
        CollaboratorUserId = collaboratorUserId;
        IssueId = issueId;
        CycleId = cycleId;
    }
}
