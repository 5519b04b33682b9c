/*
 * Command asking to turn off an issue's reminder, naming the issue and the editing user.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DeactivateIssueReminder : Command
{
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<Domain.Users.User> EditorId { get; set; }
}
