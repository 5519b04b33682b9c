/*
 * Command to dismiss the assignee of issue Id as EditorId, carrying an id for a possible new
 * invitation.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DismissAssignee : Command
{
    public Id<Issue> Id { get; set; }
    public Id<User> EditorId { get; set; }

    /// <summary>
    /// Used only when the handler creates a new open invitation for a workgroup issue that had
    /// none; otherwise it is ignored.
    /// </summary>
    public Id<IssueAssigneeInvitation> NewIssueAssigneeInvitationId { get; set; }
}
