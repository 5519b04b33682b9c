/*
 * Records that a collaborator handed an issue to an assignee, together with the resulting state.
 * It implements no interface beyond DomainEvent, and its public constructor is obsolete in favour
 * of IssueAssigneeAcceptedV1.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueDelegated;

public class IssueDelegatedV1 : DomainEvent
{
    public Id<Users.User> CollaboratorId { get; protected set; }
    public Id<Users.User> AssigneeId { get; protected set; }
    public IssueState State { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }

    protected IssueDelegatedV1() { }

    [Obsolete("Use IssueAssigneeAcceptedV1")]
    public IssueDelegatedV1(Id<Issue> issueId, Id<Users.User> collaboratorId, Id<Users.User> assigneeId, IssueState state)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        AssigneeId = assigneeId;
        State = state;
    }
}
