/*
 * Command that reopens an issue; when ReopenedAt is null, the handler uses the current UTC time.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class ReopenIssue : Command
{
    public Id<Issue> Id { get; set; }

    public Id<User> EditorId { get; set; }
    
    public DateTime? ReopenedAt { get; set; }
}
