/*
 * Obsolete event recording that a collaborator attached a workgroup to an issue's assignee
 * invitation, with a read-only collection of workgroup members to invite. It implements
 * IChangeRemoteIssueListAssignation and has only a protected constructor.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.AssigneeInvitations.Events;

[Obsolete]
public class WorkgroupAttachedToInvitationV1 : DomainEvent, IChangeRemoteIssueListAssignation
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<Users.User> CollaboratorUserId { get; protected set; }
    public Id<Workgroup> AttachedWorkgroupId { get; protected set; }
    public IReadOnlyCollection<Id<Users.User>> WorkgroupMembersToInvite { get; protected set; }

    protected WorkgroupAttachedToInvitationV1()
    {
    }
}
