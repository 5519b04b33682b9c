/*
 * Event-sourced entity for one engagement notification, holding its engagement, user, channel,
 * category, message, day and optional removal time. It can be built in three ways: from an archive
 * snapshot using that snapshot's version, from a stored event history with a stream version, or as
 * a new notification by applying a creation event. Fields change only in the constructors and the
 * When handlers. Removal is one-way: once _removedAt holds a value, Remove produces no further
 * event.
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.UsersEngagement.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.UsersEngagement;

public class UserEngagementNotification : EventSourcedEntity<UserEngagementNotification>
{
	private Id<UserEngagement> _promptId;

	private UserMobilizationMessage _message;

	private string _category;

	private Id<User> _userId;

	private UserEngagementNotificationChannel _channel;

	private DateOnly _notificationDate;

	private DateTime? _removedAt;

	public override Id<UserEngagementNotification> Id { get; protected set; }

	#region GuardedMethods
	/// <summary>
	/// The fields have no public getters, so these internal accessors are how other domain code
	/// reads a notification's values.
	/// </summary>
	internal UserMobilizationMessage GetUserMobilizationMessage() => _message;

	internal string GetCategory() => _category;

	internal UserEngagementNotificationChannel GetChannel() => _channel;
	internal DateOnly GetNotificationDate() => _notificationDate;
	internal DateTime? GetRemovedAt() => _removedAt;
	#endregion

	internal UserEngagementNotification(
		Id<UserEngagementNotification> id,
		Id<UserEngagement> promptId,
		UserMobilizationMessage message,
		string category,
		Id<User> userId,
		UserEngagementNotificationChannel channel,
		DateOnly notificationDate,
		DateTime? removedAt,
		UserEngagementArchivedV1 @event
	) : base(@event.Version)
	{
		Id = id;
		_promptId = promptId;
		_message = message;
		_category = category;
		_userId = userId;
		_channel = channel;
		_notificationDate = notificationDate;
		_removedAt = removedAt;
	}

	/// <summary>
	/// Passes the stored events and the stream version to the base class, so state comes from the
	/// event history and is not assigned directly here.
	/// </summary>
	public UserEngagementNotification(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
	{
	}

	public UserEngagementNotification(
		Id<UserEngagementNotification> id,
		Id<UserEngagement> promptId,
		Id<User> userId,
		DateOnly notificationDate,
		UserEngagementNotificationChannel channel,
		string category,
		UserMobilizationMessage message
	)
	{
		Apply(new UserEngagementNotificationCreatedV1(id, promptId, userId, notificationDate, channel, category, message));
	}

	/// <summary>
	/// Builds the creation event without creating an entity or applying the event, leaving the
	/// caller to decide where the event goes.
	/// </summary>
	internal static UserEngagementNotificationCreatedV1 CreateFor(
		Id<UserEngagementNotification> id,
		Id<UserEngagement> promptId,
		Id<User> userId,
		DateOnly notificationDate,
		UserEngagementNotificationChannel channel,
		string category,
		UserMobilizationMessage message
	)
	{
		return new UserEngagementNotificationCreatedV1(id, promptId, userId, notificationDate, channel, category, message);
	}

	/// <summary>
	/// Leaves _removedAt untouched, so a newly created notification starts with no removal time.
	/// </summary>
	private void When(UserEngagementNotificationCreatedV1 engagementNotificationCreated)
	{
		Id = engagementNotificationCreated.Id;
		_promptId = engagementNotificationCreated.PromptId;
		_userId = engagementNotificationCreated.UserId;
		_category = engagementNotificationCreated.Category;
		_channel = engagementNotificationCreated.Channel;
		_message = engagementNotificationCreated.Message;
		_notificationDate = engagementNotificationCreated.NotificationDate;
	}

	public UserEngagementNotificationRemovedV1? Remove(DateTime removedAt)
	{
		// When already removed, this returns null instead of raising a second removal event, so
		// repeated calls keep the first removal time.
		if (_removedAt.HasValue) return null;

		var @event = new UserEngagementNotificationRemovedV1(Id, _promptId, _userId, _notificationDate, removedAt);

		Apply(@event);

		return @event;
	}

	private void When(UserEngagementNotificationRemovedV1 userEngagementNotificationRemoved)
	{
		_removedAt = userEngagementNotificationRemoved.RemovedAt;
	}
}
