/*
 * Event carrying a new day-only prompt date. UserEngagementPrompt.Recalculate applies it only when
 * the calculated date differs from the current PromptDate, and the handler for this event copies
 * the date into PromptDate.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using TaskManager.Common.Types;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.UsersEngagement.Events;

public class PromptDateSetV1 : DomainEvent
{
	public Id<UserEngagement> Id { get; protected set; }
	public Id<User> UserId { get; protected set; }
	public DateOnly PromptDate { get; protected set; }
	protected PromptDateSetV1()
	{
	}

	public PromptDateSetV1(Id<UserEngagement> id, Id<User> userId, DateOnly promptDate)
	{
		Id = id;
		UserId = userId;
		PromptDate = promptDate;
	}
}
