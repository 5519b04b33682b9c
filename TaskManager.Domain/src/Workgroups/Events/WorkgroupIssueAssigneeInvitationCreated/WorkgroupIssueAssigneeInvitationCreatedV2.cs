/*
 * Obsolete payload that ties a workgroup to an issue assignee invitation and the issue it
 * concerns. One of its constructors also takes a source event.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events.WorkgroupIssueAssigneeInvitationCreated;

/// <summary>
/// Because this attribute has no message, any use of the type raises warning CS0612.
/// </summary>
[Obsolete]
public class WorkgroupIssueAssigneeInvitationCreatedV2 : DomainEvent
{
    protected WorkgroupIssueAssigneeInvitationCreatedV2() { }
    
    /// <summary>
    /// Runs the three-argument constructor first, so the payload is in place when
    /// CloneCommonProperties is called with the given event.
    /// </summary>
    public WorkgroupIssueAssigneeInvitationCreatedV2(Id<Workgroup> id, Id<IssueAssigneeInvitation> invitationId, Id<Issue> issueId, IDomainEvent domainEvent)
        : this(id, invitationId, issueId)
    {
        CloneCommonProperties(domainEvent);
    }

    public WorkgroupIssueAssigneeInvitationCreatedV2(Id<Workgroup> id, Id<IssueAssigneeInvitation> invitationId, Id<Issue> issueId)
    {
        Id = id;
        InvitationId = invitationId;
        IssueId = issueId;
    }
    
    public Id<Workgroup> Id { get; protected set; }
    public Id<IssueAssigneeInvitation> InvitationId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
}
