/*
 * Command to create a workgroup context with a caller-chosen Id in a given workgroup.
 * CreateWorkgroupContextHandler applies it, and WorkgroupContextNameValidator checks its Name.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.WorkgroupContexts;

public class CreateWorkgroupContext: Command
{
	public Id<WorkgroupContext> Id { get; set; }
	public Id<Workgroup> WorkgroupId { get; set; }
	public Id<User> CreatorUserId { get; set; }
	public string Name { get; set; }
	public string Color { get; set; }
}
