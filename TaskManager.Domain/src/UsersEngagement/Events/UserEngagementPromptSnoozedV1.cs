/*
 * Event recording that prompting is snoozed until a given day. UserEngagementPrompt.Snooze applies
 * it unless the current snooze date is already later, and its handler stores SnoozeUntil.
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing;
using TaskManager.Domain.Users;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.UsersEngagement.Events;

public class UserEngagementPromptSnoozedV1 : DomainEvent
{
	public Id<UserEngagement> Id { get; protected set; }
	public Id<User> UserId { get; protected set; }
	public DateOnly SnoozeUntil { get; protected set; }

	protected UserEngagementPromptSnoozedV1()
	{
	}
	public UserEngagementPromptSnoozedV1(Id<UserEngagement> id, Id<User> userId, DateOnly snoozeUntil)
	{
		Id = id;
		UserId = userId;
		SnoozeUntil = snoozeUntil;
	}
}
