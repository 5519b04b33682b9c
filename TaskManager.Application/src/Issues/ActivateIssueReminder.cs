/*
 * Declares a data-only command naming an issue, a user and the date of a reminder to activate.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Application.Issues;

public class ActivateIssueReminder : Command
{
    public Id<Issue> IssueId { get; set; } = default!;
    public Id<User> UserId { get; set; } = default!;
    public DateTime ReminderDate { get; set; } = default!;
}
