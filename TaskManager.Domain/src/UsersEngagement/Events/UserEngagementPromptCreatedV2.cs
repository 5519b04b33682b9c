/*
 * Stream-initializing event for prompt creation, carrying the engagement id, the user, the
 * creation time and whether prompting starts enabled.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.UsersEngagement.Events;


public class UserEngagementPromptCreatedV2 : DomainEvent, IInitializeStream
{
	public Id<UserEngagement> Id { get; protected set; }
	public Id<User> UserId { get; protected set; }
	public bool IsEnabled { get; protected set; }
	public DateTime DateCreated { get; protected set; }

	protected UserEngagementPromptCreatedV2()
	{
	}
	public UserEngagementPromptCreatedV2(Id<UserEngagement> id, Id<User> userId, DateTime dateCreated, bool isEnabled)
	{
		Id = id;
		UserId = userId;
		DateCreated = dateCreated;
		IsEnabled = isEnabled;
	}
	/// <summary>
	/// After the basic constructor runs, this overload also assigns the inherited EventId and
	/// OccuredAt from its arguments, so the caller decides both values.
	/// </summary>
	public UserEngagementPromptCreatedV2(Id<UserEngagement> id, Id<User> userId, DateTime dateCreated, bool isEnabled, long eventId, DateTime occurredAt) : this(id, userId, dateCreated, isEnabled)
	{
		EventId = eventId;
		OccuredAt = occurredAt;
	}
}
