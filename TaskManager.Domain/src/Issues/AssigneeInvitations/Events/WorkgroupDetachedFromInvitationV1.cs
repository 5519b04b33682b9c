/*
 * Obsolete event recording that a collaborator detached a workgroup from an issue's assignee
 * invitation, with a read-only collection of workgroup members to remove from it. It implements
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
public class WorkgroupDetachedFromInvitationV1 : DomainEvent, IChangeRemoteIssueListAssignation
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<Users.User> CollaboratorUserId { get; protected set; }
    public Id<Workgroup> RemovedWorkgroupId { get; protected set; }
    public IReadOnlyCollection<Id<Users.User>> WorkgroupMembersToRemoveFromInvitation { get; protected set; }

    protected WorkgroupDetachedFromInvitationV1()
    {
    }
}
