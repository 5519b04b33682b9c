/*
 * Command that resolves an issue; ResolvedAt is a non-nullable DateTime, so it holds
 * DateTime.MinValue when it is never assigned.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class ResolveIssue : Command
{
    public Id<Issue> Id { get; set; }

    public Id<User> EditorId { get; set; }

    public DateTime ResolvedAt { get; set; }
}
