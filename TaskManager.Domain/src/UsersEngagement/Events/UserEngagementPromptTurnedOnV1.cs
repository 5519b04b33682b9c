/*
 * Event for enabling the prompt; UserEngagementPrompt.TurnOn applies it only while disabled, and
 * its handler sets IsEnabled to true.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.UsersEngagement.Events;

public class UserEngagementPromptTurnedOnV1 : DomainEvent
{
	public Id<UserEngagement> Id { get; protected set; }
	public Id<User> UserId { get; protected set; }
	protected UserEngagementPromptTurnedOnV1()
	{
	}
	public UserEngagementPromptTurnedOnV1(Id<UserEngagement> id, Id<User> userId)
	{
		Id = id;
		UserId = userId;
	}
}
