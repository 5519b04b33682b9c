/*
 * Defines the event for a cancelled assignee invitation, holding the issue, its creator, the
 * collaborator, the invited and new assignee ids, and the issue state. Its only constructor is
 * protected and marked obsolete, so instances come only from subclasses or reflection, and every
 * property is set only through protected setters.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueAssigneeInvitationCancelled;

public class IssueAssigneeInvitationCancelledV1 : DomainEvent, IIssueEvent, IChangeRemoteIssueListAssignation
{
    public Id<User> IssueCreatorId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> CollaboratorId { get; protected set; }
    public Id<User> InvitedAssigneeId { get; protected set; }
    public Id<User> NewAssigneeId { get; protected set; }

    public IssueState State { get; protected set; }


    [Obsolete]
    protected IssueAssigneeInvitationCancelledV1()
    {
    }

    public Id<Issue> GetIssueId()
    {
        return IssueId;
    }
}
