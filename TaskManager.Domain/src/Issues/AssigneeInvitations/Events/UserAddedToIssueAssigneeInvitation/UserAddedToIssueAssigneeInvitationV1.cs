/*
 * Event recording that a collaborator added a user to an issue's assignee invitation; it
 * implements IChangeAssigneeInvitation through a qualified name. It carries no issue id, and its
 * public constructor is marked obsolete, unlike V2, which adds IssueId and copies common
 * properties from a source event.
 */
using System;
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.AssigneeInvitations.Events.UserAddedToIssueAssigneeInvitation;

public class UserAddedToIssueAssigneeInvitationV1 : DomainEvent, AssigneeInvitations.IChangeAssigneeInvitation
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; }
    public Id<Users.User> CollaboratorUserId { get; protected set; }
    public Id<Users.User> AddedUserId { get; protected set; }

    protected UserAddedToIssueAssigneeInvitationV1()
    {
    }

    [Obsolete]
    public UserAddedToIssueAssigneeInvitationV1(Id<IssueAssigneeInvitation> assigneeInvitationId,
        Id<Users.User> collaboratorUserId,
        Id<Users.User> addedUserId)
    {
        AssigneeInvitationId = assigneeInvitationId;
        CollaboratorUserId = collaboratorUserId;
        AddedUserId = addedUserId;
    }
}
