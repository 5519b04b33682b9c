/*
 * Command that names the issue whose reminder is removed and the user who removes it.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class RemoveIssueReminder : Command
{
    public Id<Issue> Id { get; set; }

    public Id<User> EditorId { get; set; }
}
