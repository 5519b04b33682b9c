/*
 * Event data recording that a collaborator reopened an issue, and the state the issue moves to.
 * The constructor does not check that state against the current one. It is tagged with the remote
 * list assignation and issue notification interfaces, and adds no members of its own beyond
 * GetIssueId.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueReopened;

public class IssueReopenedV1 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation, IChangeIssueNotifications
{
    public Id<User> CollaboratorId { get; protected set; } = null!;

    public IssueState TargetState { get; protected set; }

    public Id<Issue> IssueId { get; protected set; } = null!;

    protected IssueReopenedV1() { }

    public IssueReopenedV1(Id<Issue> issueId, Id<User> collaboratorId, IssueState targetState)
    {
        IssueId = issueId;
        CollaboratorId = collaboratorId;
        TargetState = targetState;
    }

    public Id<Issue> GetIssueId() => IssueId;
}
