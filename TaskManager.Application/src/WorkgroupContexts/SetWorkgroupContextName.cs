/*
 * Command to rename a context. WorkgroupContextNameValidator also validates its Name for
 * white-space, uniqueness within WorkgroupId, and length.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.WorkgroupContexts;

public class SetWorkgroupContextName: Command
{
	public Id<WorkgroupContext> ContextId { get; set; }
	public Id<Workgroup> WorkgroupId { get; set; }
	public Id<User> EditorId { get; set; }
	public string Name { get; set; }
}
