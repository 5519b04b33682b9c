/*
 * Obsolete stream-initializing event for prompt creation, with the same four properties as
 * UserEngagementPromptCreatedV2: engagement id, user, creation time and enabled flag. Its
 * constructor takes dateCreated before isEnabled.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.UsersEngagement.Events;

[Obsolete("Use UserEngagementPromptCreatedV2 instead")]
public class UserEngagementPromptCreatedV1 : DomainEvent, IInitializeStream
{
	public Id<UserEngagement> Id { get; protected set; }
	public Id<User> UserId { get; protected set; }
	public bool IsEnabled { get; protected set; }
	public DateTime DateCreated { get; protected set; }

	protected UserEngagementPromptCreatedV1()
	{
	}
	public UserEngagementPromptCreatedV1(Id<UserEngagement> id, Id<User> userId, DateTime dateCreated, bool isEnabled)
	{
		Id = id;
		UserId = userId;
		DateCreated = dateCreated;
		IsEnabled = isEnabled;
	}
}
