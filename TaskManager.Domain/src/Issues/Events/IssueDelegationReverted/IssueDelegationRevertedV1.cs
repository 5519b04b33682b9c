/*
 * Records that a collaborator undid a delegation, storing the issue id, the assignee and the
 * resulting state. It implements no interface beyond DomainEvent, and nothing in it is marked
 * obsolete.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueDelegationReverted;

public class IssueDelegationRevertedV1 : DomainEvent
{
    public Id<Users.User> CollaboratorId { get; protected set; }
    public Id<Users.User> AssigneeId { get; protected set; }
    public IssueState State { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }

    protected IssueDelegationRevertedV1() { }

    public IssueDelegationRevertedV1(Id<Issue> issueId, Id<Users.User> collaboratorId, Id<Users.User> assigneeId, IssueState state)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        AssigneeId = assigneeId;
        State = state;
    }
}
