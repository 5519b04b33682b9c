/*
 * Extends the event-sourced repository for user engagements with a lookup keyed by the owning
 * user's id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.UsersEngagement;

namespace TaskManager.Application.UsersEngagement
{
	public interface IUsersEngagementRepository : IEventSourcedEntityRepository<UserEngagement>
	{
		UserEngagement GetByUserId(Id<User> userId);
	}
}
