/*
 * Command that clears an issue's delay; when DelayRemovedAt is null the handler uses the current
 * UTC time instead.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class RemoveIssueDelay : Command
{
    public Id<Issue> Id { get; set; }

    public Id<User> EditorId { get; set; }

    public DateTime? DelayRemovedAt { get; set; }
}
