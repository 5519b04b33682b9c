/*
 * Event for disabling the prompt; UserEngagementPrompt.TurnOff applies it only while enabled, and
 * its handler sets IsEnabled to false.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.UsersEngagement.Events;

public class UserEngagementPromptTurnedOffV1 : DomainEvent
{
	public Id<UserEngagement> Id { get; protected set; }
	public Id<User> UserId { get; protected set; }
	protected UserEngagementPromptTurnedOffV1()
	{
	}
	public UserEngagementPromptTurnedOffV1(Id<UserEngagement> id, Id<User> userId)
	{
		Id = id;
		UserId = userId;
	}
}
