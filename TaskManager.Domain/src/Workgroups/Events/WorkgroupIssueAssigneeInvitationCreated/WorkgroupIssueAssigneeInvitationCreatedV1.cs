/*
 * Links a workgroup to an issue assignee invitation by identifier. It has no public constructor,
 * so only derived types or reflection create it.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Workgroups.Events.WorkgroupIssueAssigneeInvitationCreated;

public class WorkgroupIssueAssigneeInvitationCreatedV1 : DomainEvent
{
    protected WorkgroupIssueAssigneeInvitationCreatedV1() { }
    
    public Id<Workgroup> Id { get; protected set; }
    public Id<IssueAssigneeInvitation> InvtitationId { get; protected set; }
}
