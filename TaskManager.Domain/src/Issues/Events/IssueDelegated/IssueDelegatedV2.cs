/*
 * Delegation event that adds a Maybe flag to the collaborator, assignee, state and issue id. Its
 * public constructor is obsolete in favour of IssueAssigneeAcceptedV1.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueDelegated;

public class IssueDelegatedV2 : DomainEvent
{
    public Id<Users.User> CollaboratorId { get; protected set; }
    public Id<Users.User> AssigneeId { get; protected set; }
    public IssueState State { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public bool Maybe { get; protected set; }

    protected IssueDelegatedV2() { }

    /// <summary>
    /// The maybe argument sits between collaboratorId and assigneeId, so positional calls must keep
    /// that order.
    /// </summary>
    [Obsolete("Use IssueAssigneeAcceptedV1")]
    public IssueDelegatedV2(Id<Issue> issueId, Id<Users.User> collaboratorId, bool maybe, Id<Users.User> assigneeId, IssueState state)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        Maybe = maybe;
        AssigneeId = assigneeId;
        State = state;
    }
}
