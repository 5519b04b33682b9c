/*
 * Event carrying an engagement id, a user id and the last-activity time. Its properties are set
 * only through its constructors, and the public constructor assigns all three.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.UsersEngagement.Events;

public class LastActivityDateIncrementedV1 : DomainEvent
{
	public Id<UserEngagement> Id { get; protected set; }
	public Id<User> UserId { get; protected set; }
	public DateTime LastActivityDate { get; protected set; }

	protected LastActivityDateIncrementedV1()
	{
	}
	public LastActivityDateIncrementedV1(Id<UserEngagement> id, Id<User> userId, DateTime lastActivityDate)
	{
		Id = id;
		UserId = userId;
		LastActivityDate = lastActivityDate;
	}
}
