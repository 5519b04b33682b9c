/*
 * Command asking for a context to be deleted by an editor. The handler compares WorkgroupId with
 * the context's own workgroup.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.WorkgroupContexts;

public class DeleteWorkgroupContext : Command
{
	public Id<WorkgroupContext> ContextId { get; set; }
	public Id<Workgroup> WorkgroupId { get; set; }
	public Id<User> EditorId { get; set; }
}
