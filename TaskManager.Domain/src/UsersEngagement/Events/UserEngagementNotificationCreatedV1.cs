/*
 * Data-only event whose constructor stores its seven arguments as given, with no checks.
 * UserEngagementNotification applies it both when a notification is built and on replay, and its
 * When handler copies each property into the matching entity field.
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing;
using TaskManager.Domain.Users;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.UsersEngagement.Events;

/// <summary>
/// First event of a notification. It holds everything the notification's state needs, so replaying
/// it alone rebuilds the notification.
/// </summary>
public class UserEngagementNotificationCreatedV1 : DomainEvent
{
	public Id<UserEngagementNotification> Id { get; protected set; }
	/// <summary>
	/// Typed as an engagement id, not a prompt id, and becomes the notification's _promptId.
	/// </summary>
	public Id<UserEngagement> PromptId { get; protected set; }
	public Id<User> UserId { get; protected set; }
	public DateOnly NotificationDate { get; protected set; }
	public UserEngagementNotificationChannel Channel { get; protected set; }
	/// <summary>
	/// Not checked for null or empty here; the value passes straight into the entity's category.
	/// </summary>
	public string Category { get; protected set; }
	public UserMobilizationMessage Message { get; protected set; }

	protected UserEngagementNotificationCreatedV1()
	{
	}

	public UserEngagementNotificationCreatedV1(Id<UserEngagementNotification> id, Id<UserEngagement> promptId, Id<User> userId, DateOnly notificationDate, UserEngagementNotificationChannel channel, string category, UserMobilizationMessage message)
	{
		Id = id;
		PromptId = promptId;
		UserId = userId;
		NotificationDate = notificationDate;
		Channel = channel;
		Category = category;
		Message = message;
	}
}
