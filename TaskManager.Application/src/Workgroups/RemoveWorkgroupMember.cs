/*
 * Defines the command for removing a member from a workgroup. It carries the workgroup id, the id
 * of the user making the change and the id of the member to remove.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.Issues;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups;

/// <summary>
/// The fields match ReassignWorkgroupMemberIssues, minus the substitution member.
/// </summary>
public class RemoveWorkgroupMember: Command
{
    public Id<Workgroup> WorkgroupId { get; set; }

    public Id<User> EditorId { get; set; }

    public Id<User> MemberId { get; set; }
}
