/*
 * Event recording that a collaborator removed a user from an assignee invitation, with the
 * invitation, issue, collaborator and removed user ids; the whole type is marked obsolete. It
 * implements both IChangeAssigneeInvitation and IChangeRemoteIssueListAssignation. Its public
 * constructor sets all four ids and then copies the common properties of a source event.
 * GetIssueId returns the stored IssueId.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.AssigneeInvitations.Events;

[Obsolete]
public class UserRemovedFromIssueAssigneeInvitationV2 : DomainEvent, IChangeAssigneeInvitation, IChangeRemoteIssueListAssignation
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<Users.User> CollaboratorUserId { get; protected set; }
    public Id<Users.User> RemovedUserId { get; protected set; }

    protected UserRemovedFromIssueAssigneeInvitationV2()
    {
    }

    public UserRemovedFromIssueAssigneeInvitationV2(Id<IssueAssigneeInvitation> assigneeInvitationId,
        Id<Users.User> collaboratorUserId,
        Id<Users.User> removedUserId,
        Id<Issue> issueId,
        IDomainEvent sourceEvent)
    {
        AssigneeInvitationId = assigneeInvitationId;
        CollaboratorUserId = collaboratorUserId;
        RemovedUserId = removedUserId;
        IssueId = issueId;
        CloneCommonProperties(sourceEvent);
    }

    public Id<Issue> GetIssueId()
    {
        return IssueId;
    }
}
