/*
 * Bundles issue capabilities such as editing, delegation, attachments, cycles, assignee
 * invitations, collaboration and requester changes with workgroup membership into one role, and
 * adds a typed user identifier.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Workgroups {
    public interface ICanManageWorkgroupMembers : ICanManageIssueDelegation,
                                           ICanEditIssue, 
                                           ICanAddAttachment,
                                           ICanManageIssueCycle,
                                           ICanInviteAssignee,
                                           ICanCancelIssueAssigneeInvitation,
                                           IAmIssueWorkgroupMember,
                                           IAmIssueCollaborator,
                                           IWorkgroupMember, 
                                           ICanChangeRequester
    {
        /// <summary>
        /// Typed Id&lt;User&gt;, unlike the string identifiers exposed by ICanChangeUserEmail and
        /// ICanRemoveUser.
        /// </summary>
        Id<User> UserId { get; }
    }
}
