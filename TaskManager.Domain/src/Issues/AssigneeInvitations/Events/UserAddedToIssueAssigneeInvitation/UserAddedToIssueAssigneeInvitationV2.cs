/*
 * Event recording that a collaborator added a user to an assignee invitation, with the invitation,
 * issue, collaborator and added user ids; the whole type is marked obsolete. Its public
 * constructor sets all four ids and then copies the common properties of a source event.
 * GetIssueId returns the stored IssueId.
 */
using System;
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.AssigneeInvitations.Events.UserAddedToIssueAssigneeInvitation;

[Obsolete]
public class UserAddedToIssueAssigneeInvitationV2 : DomainEvent, IChangeAssigneeInvitation
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<Users.User> CollaboratorUserId { get; protected set; }
    public Id<Users.User> AddedUserId { get; protected set; }

    protected UserAddedToIssueAssigneeInvitationV2()
    {
    }

    public UserAddedToIssueAssigneeInvitationV2(Id<IssueAssigneeInvitation> assigneeInvitationId,
        Id<Users.User> collaboratorUserId,
        Id<Users.User> addedUserId,
        Id<Issue> issueId,
        IDomainEvent sourceEvent)
    {
        AssigneeInvitationId = assigneeInvitationId;
        CollaboratorUserId = collaboratorUserId;
        AddedUserId = addedUserId;
        IssueId = issueId;
        CloneCommonProperties(sourceEvent);
    }

    public Id<Issue> GetIssueId()
    {
        return IssueId;
    }
}
