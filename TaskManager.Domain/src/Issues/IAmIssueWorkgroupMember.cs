/*
 * Workgroup member role. It adds inviting and cancelling assignees and changing the requester to
 * collaborator access, and brings a workgroup id through IWorkgroupMember.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public interface IAmIssueWorkgroupMember : IAmIssueCollaborator, ICanInviteAssignee, ICanCancelIssueAssigneeInvitation,
    IWorkgroupMember, ICanChangeRequester
{
    Id<User> UserId { get; }
}
