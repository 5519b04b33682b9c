/*
 * Identifies the assignee invitation that a change applies to.
 */
using TaskManager.Common;

namespace TaskManager.Domain.Issues.AssigneeInvitations;

public interface IChangeAssigneeInvitation
{
    public Id<IssueAssigneeInvitation> AssigneeInvitationId { get; }
}
