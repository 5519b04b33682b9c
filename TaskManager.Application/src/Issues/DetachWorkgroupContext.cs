/*
 * Command naming the workgroup context to change, the issue to remove from it, and the acting
 * user.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DetachWorkgroupContext : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
    public Id<WorkgroupContext> ContextId { get; set; }
}
