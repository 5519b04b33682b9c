/*
 * Snapshot event that captures the whole state of a user engagement and marks its stream as
 * archived through IArchiveStream. The state covers the stream version, the prompt, keyed review
 * prompt times, the notifications and past notification dates. The nested classes repeat the
 * fields of the prompt and notification entities. Those entities have internal constructors that
 * take these snapshot values plus this event and pass its Version to their base class. StreamId
 * exposes the string value of Id.
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.UsersEngagement.Events;

public class UserEngagementArchivedV1 : DomainEvent, IArchiveStream
{
	public Id<UserEngagement> Id { get; protected set; }
	public Id<User> UserId { get; protected set; }
	public DateTime UserLastActivityDate { get; protected set; }
	public int NextNotificationId { get; protected set; }
	public UserEngagementPrompt Prompt { get; protected set; }
	public IReadOnlyDictionary<string, DateTime> MobileReviewPromptDates { get; protected set; }
	public IReadOnlyCollection<UserEngagementNotification> Notifications { get; protected set; }
	public IReadOnlyCollection<DateTime> UserNotifiedAtDates { get; protected set; }

	/// <summary>
	/// Stream version at the moment of archiving; the prompt and notification constructors that
	/// rebuild from this event hand it to their base class as their version.
	/// </summary>
	public int Version { get; protected set; }

	public string StreamId => Id.Value;

	protected UserEngagementArchivedV1()
	{
	}

	/// <summary>
	/// version is the second parameter, ahead of userId, which differs from the property order, so
	/// positional callers must follow this signature.
	/// </summary>
	public UserEngagementArchivedV1(Id<UserEngagement> id, int version, Id<User> userId, DateTime userLastActivityDate, int nextNotificationId, UserEngagementPrompt prompt, IReadOnlyDictionary<string, DateTime> mobileReviewPromptDates, IReadOnlyCollection<UserEngagementNotification> notifications, IReadOnlyCollection<DateTime> userNotifiedAtDates)
	{
		Id = id;
		Version = version;
		UserId = userId;
		UserLastActivityDate = userLastActivityDate;
		NextNotificationId = nextNotificationId;
		Prompt = prompt;
		MobileReviewPromptDates = mobileReviewPromptDates;
		Notifications = notifications;
		UserNotifiedAtDates = userNotifiedAtDates;
	}

	public class UserEngagementPrompt
	{
		/// <summary>
		/// The qualified Domain.UsersEngagement.UserEngagementPrompt is needed because inside this
		/// class the simple name resolves to the nested snapshot class, not the entity.
		/// </summary>
		public Id<Domain.UsersEngagement.UserEngagementPrompt> Id { get; protected set; }
		public Id<User> UserId { get; protected set; }
		public bool IsEnabled { get; protected set; }
		public DateOnly? SnoozedUntil { get; protected set; }
		public Id<UserEngagement> EngagementId { get; protected set; }
		public DateOnly? PromptDate { get; protected set; }

		protected UserEngagementPrompt()
		{
		}

		public UserEngagementPrompt(Id<Domain.UsersEngagement.UserEngagementPrompt> id, Id<User> userId, bool isEnabled, DateOnly? snoozedUntil, Id<UserEngagement> engagementId, DateOnly? promptDate)
		{
			Id = id;
			UserId = userId;
			IsEnabled = isEnabled;
			SnoozedUntil = snoozedUntil;
			EngagementId = engagementId;
			PromptDate = promptDate;
		}
	}

	public class UserEngagementNotification
	{
		public Id<Domain.UsersEngagement.UserEngagementNotification> Id { get; protected set; }
		/// <summary>
		/// Typed as an engagement id, matching the notification entity's _promptId field, even
		/// though it is named as a prompt id.
		/// </summary>
		public Id<UserEngagement> PromptId { get; protected set; }
		public UserMobilizationMessage Message { get; protected set; }
		public string Category { get; protected set; }
		public Id<User> UserId { get; protected set; }
		public UserEngagementNotificationChannel Channel { get; protected set; }
		public DateOnly NotificationDate { get; protected set; }
		public DateTime? RemovedAt { get; protected set; }

		protected UserEngagementNotification()
		{
		}

		public UserEngagementNotification(Id<Domain.UsersEngagement.UserEngagementNotification> id, Id<UserEngagement> promptId, UserMobilizationMessage message, string category, Id<User> userId, UserEngagementNotificationChannel channel, DateOnly notificationDate, DateTime? removedAt)
		{
			Id = id;
			PromptId = promptId;
			Message = message;
			Category = category;
			UserId = userId;
			Channel = channel;
			NotificationDate = notificationDate;
			RemovedAt = removedAt;
		}
	}
}
