/*
 * Stream-initializing event (IInitializeStream) that creates an engagement, carrying its id, the
 * user and the creation time.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.UsersEngagement.Events;

public class UserEngagementCreatedV1 : DomainEvent, IInitializeStream
{
	public Id<UserEngagement> Id { get; protected set; }
	public Id<User> UserId { get; protected set; }
	public DateTime DateCreated { get; protected set; }

	protected UserEngagementCreatedV1()
	{
	}
	public UserEngagementCreatedV1(Id<UserEngagement> id, Id<User> userId, DateTime dateCreated)
	{
		Id = id;
		UserId = userId;
		DateCreated = dateCreated;
	}

	/// <summary>
	/// Chains to the basic constructor first, so the three fields are set before
	/// CloneCommonProperties copies shared event data from sourceEvent.
	/// </summary>
	public UserEngagementCreatedV1(Id<UserEngagement> id, Id<User> userId, DateTime dateCreated, IDomainEvent sourceEvent) : this(id, userId, dateCreated)
	{
		this.CloneCommonProperties(sourceEvent);
	}
}
