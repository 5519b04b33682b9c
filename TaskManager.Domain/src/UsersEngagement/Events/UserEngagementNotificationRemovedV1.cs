/*
 * Event recording the removal of one engagement notification. It carries the notification id, its
 * engagement id, the user, the day-only notification date and the removal time.
 * UserEngagementNotification.Remove creates it and applies it.
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing;
using TaskManager.Domain.Users;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.UsersEngagement.Events;

public class UserEngagementNotificationRemovedV1 : DomainEvent
{
	public Id<UserEngagementNotification> Id { get; protected set; }
	public Id<UserEngagement> PromptId { get; protected set; }
	public Id<User> UserId { get; protected set; }
	public DateTime RemovedAt { get; protected set; }
	public DateOnly NotificationDate { get; protected set; }

	protected UserEngagementNotificationRemovedV1()
	{
	}
	/// <summary>
	/// notificationDate comes before removedAt here, the reverse of the property order, so
	/// positional callers must match this signature.
	/// </summary>
	public UserEngagementNotificationRemovedV1(Id<UserEngagementNotification> id, Id<UserEngagement> promptId, Id<User> userId, DateOnly notificationDate, DateTime removedAt)
	{
		Id = id;
		PromptId = promptId;
		UserId = userId;
		NotificationDate = notificationDate;
		RemovedAt = removedAt;
	}
}
