/*
 * Extends the event-sourced repository for workgroups orders with two lookups keyed by the owning
 * user's id, one of them also named for creation.
 */
using TaskManager.Domain.Users;
using TaskManager.Domain.WorkgroupsOrders;
using TaskManager.Common;

namespace TaskManager.Application.WorkgroupsOrders
{
	public interface IWorkgroupsOrderRepository : IEventSourcedEntityRepository<WorkgroupsOrder>
	{
		WorkgroupsOrder GetForOwner(Id<User> ownerUserId);
		WorkgroupsOrder GetOrCreateForOwner(Id<User> ownerUserId);
	}
}
