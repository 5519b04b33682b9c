/*
 * Command naming the assignee invitation whose notification is dismissed and the acting user. The
 * explicit parameterless constructor lets the properties be filled after construction.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DismissIssueAssigneeInvitationNotification : Command
{
    public DismissIssueAssigneeInvitationNotification()
    {
    }
        
    public Id<IssueAssigneeInvitation> InvitationId { get; set; }
    public Id<User> EditorId { get; set; }
}
