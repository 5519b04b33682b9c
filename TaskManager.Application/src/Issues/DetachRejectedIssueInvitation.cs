/*
 * Obsolete command that carries issue, invitation and editor ids. Its protected constructor means
 * only derived classes or reflection-based creation can build instances.
 */
using TaskManager.Common;
using System;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

[Obsolete]
public class DetachRejectedIssueInvitation : Command
{
    protected DetachRejectedIssueInvitation() { }

    public Id<Issue> IssueId { get; set; }
    public Id<IssueAssigneeInvitation> InvitationId { get; set; }
    public Id<User> EditorId { get; set; }
}
