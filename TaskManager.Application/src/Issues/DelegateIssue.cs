/*
 * Command to delegate an issue to an assignee, a workgroup or both. Unlike DelegateIssueV2 it has
 * no AssigneeIsVirtual flag, so the handler works that flag out itself.
 */
using TaskManager.Common;
using System;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DelegateIssue : Command, IDelegateIssueCommand
{
    /// <summary>
    /// The parameterless constructor carries [Obsolete], so code that constructs this command
    /// directly gets a compiler warning.
    /// </summary>
    [Obsolete]
    public DelegateIssue()
    {
    }

    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<Domain.Users.User> EditorId { get; set; }
    public Id<Domain.Issues.AssigneeInvitations.IssueAssigneeInvitation> IssueAssigneeInvitationId { get; set; }
    public Id<Domain.Users.User>? AssigneeId { get; set; }
    public string? AssigneeDisplayName { get; set; }
    public string? AssigneeOriginalDisplayName { get; set; }
    public string? AssigneeEmailAddress { get; set; }
    public string? AssigneeAvatarPath { get; set; }
    public string? AssigneeAvatarVariant { get; set; }
    public Id<Domain.Workgroups.Workgroup>? WorkgroupId { get; set; }
    public Id<Domain.Workgroups.WorkgroupSection>? WorkgroupSectionId { get; set; }
}
