/*
 * Command naming the context to change, the issue to remove from it, and the acting user.
 */
using TaskManager.Common;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DetachContext : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
    public Id<Context> ContextId { get; set; }
}
