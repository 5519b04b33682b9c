/*
 * Command to undo an invitation for an issue's requester, marked obsolete.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.Users;
using TaskManager.Domain.Issues;

namespace TaskManager.Application.Issues;

[Obsolete]
public class RevertRequesterInvitation : Command
{
    public Id<User> EditorId { get; set; }
    public Id<Issue> IssueId { get; set; }
}
