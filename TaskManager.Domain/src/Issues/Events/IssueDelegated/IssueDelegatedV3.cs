/*
 * Delegation event that also carries the issue creator's id, and implements IIssueEvent and
 * IChangeRemoteIssueListAssignation. The whole class is marked obsolete in favour of
 * IssueAssigneeAcceptedV2.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueDelegated;

[Obsolete("Use IssueAssigneeAcceptedV2")]
public class IssueDelegatedV3 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation
{
    public Id<Users.User> CollaboratorId { get; protected set; }
    public Id<Users.User> AssigneeId { get; protected set; }
    public IssueState State { get; protected set; }
    public Id<Users.User> IssueCreatorId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public bool Maybe { get; protected set; }

    protected IssueDelegatedV3() { }

    /// <summary>
    /// There is no overload taking a source event, so nothing in this class copies common
    /// properties from another event.
    /// </summary>
    public IssueDelegatedV3(Id<Issue> issueId, Id<Users.User> issueCreatorId, Id<Users.User> collaboratorId, bool maybe, Id<Users.User> assigneeId, IssueState state)
    {
        IssueId = issueId;
        IssueCreatorId = issueCreatorId;
        CollaboratorId = collaboratorId;
        Maybe = maybe;
        AssigneeId = assigneeId;
        State = state;
    }
    public Id<Issue> GetIssueId() => IssueId;
}
