/*
 * Event recording that a user was notified, keyed by the engagement id that is held in PromptId.
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing;
using TaskManager.Domain.Users;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.UsersEngagement.Events;

public class UserNotifiedV1 : DomainEvent
{
	public Id<UserEngagement> PromptId { get; protected set; }
	public Id<User> UserId { get; protected set; }
	public DateTime NotificationDate { get; protected set; }

	protected UserNotifiedV1()
	{
	}

	public UserNotifiedV1(
		Id<UserEngagement> promptId,
		Id<User> userId,
		DateOnly notificationDate
	)
	{
		PromptId = promptId;
		UserId = userId;
		// The day-only argument is converted with ToDateTime, so NotificationDate is a DateTime
		// even though callers pass a date.
		NotificationDate = notificationDate.ToDateTime();
	}
}
