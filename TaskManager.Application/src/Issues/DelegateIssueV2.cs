/*
 * Command to delegate an issue to an assignee, a workgroup or both. It matches DelegateIssue but
 * carries the assignee's virtual flag itself.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DelegateIssueV2 : Command, IDelegateIssueCommand
{
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<Domain.Users.User> EditorId { get; set; }
    public Id<Domain.Issues.AssigneeInvitations.IssueAssigneeInvitation> IssueAssigneeInvitationId { get; set; }
    public Id<Domain.Users.User>? AssigneeId { get; set; }
    public string? AssigneeDisplayName { get; set; }
    public string? AssigneeOriginalDisplayName { get; set; }
    public string? AssigneeEmailAddress { get; set; }
    public string? AssigneeAvatarPath { get; set; }
    public string? AssigneeAvatarVariant { get; set; }
    /// <summary>
    /// Handed straight to the shared handler path, so DetermineIsVirtual is not called for this
    /// command.
    /// </summary>
    public bool AssigneeIsVirtual { get; set; }
    public Id<Domain.Workgroups.Workgroup>? WorkgroupId { get; set; }
    public Id<Domain.Workgroups.WorkgroupSection>? WorkgroupSectionId { get; set; }
}
