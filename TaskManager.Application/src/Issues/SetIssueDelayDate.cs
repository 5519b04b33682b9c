/*
 * Command to postpone an issue until a given date, naming the acting user.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class SetIssueDelayDate : Command
{
    public Id<Issue> Id { get; set; }
    public Id<User> EditorId { get; set; }
    public DateTime DelayDate { get; set; }
}
