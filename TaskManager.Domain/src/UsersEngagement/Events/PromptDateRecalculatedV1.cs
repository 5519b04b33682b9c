/*
 * Event marking that the prompt date was recalculated, stamped with the full time of the
 * recalculation. UserEngagementPrompt.Recalculate applies it on every call, and its handler there
 * changes no state.
 */
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.UsersEngagement.Events;

public class PromptDateRecalculatedV1 : DomainEvent
{
	public Id<UserEngagement> Id { get; protected set; }
	public Id<User> UserId { get; protected set; }
	public DateTime PromptRecalculatedAt { get; protected set; }

	protected PromptDateRecalculatedV1()
	{
	}

	public PromptDateRecalculatedV1(Id<UserEngagement> id, Id<User> userId, DateTime promptRecalculatedAt)
	{
		Id = id;
		UserId = userId;
		PromptRecalculatedAt = promptRecalculatedAt;
	}
}
