/*
 * Turns user-notification and issue domain events into balloon push notifications, buffering
 * additions and removals while events are applied and sending them in AcceptChanges. Each handler
 * builds a notification item and passes it to HandleNewNotification or HandleRemovedNotification.
 * The two buffers are hash sets that compare items by runtime class, notification type and data
 * id. A removal of an item still pending in the same batch therefore cancels it instead of
 * producing a dismissal. AcceptChanges commits the base state first. Outside reprocessing mode it
 * then enqueues the new items and publishes a dismiss message for each removed one, logging
 * failures item by item.
 */
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.IdGeneration;
using TaskManager.Common.Messaging;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations.Events;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Reactions;
using TaskManager.Domain.UserNotifications.Events;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.DomainEventsObservers;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueCommentReactionAdded;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueCommentReceived;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueMovedToReview;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssuePingReceived;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;
using TaskManager.Infrastructure.Views;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DomainEventsObservers;

public class BalloonNotificationsEventsObserver : UserNotificationsObserver<BalloonNotificationsEventsObserver>
{
    private readonly UserProfile _userProfile;
    private readonly IEnqueueBalloonNotifications _balloonNotifications;
    private readonly IPublishMessage _messageBus;
    private readonly IGenerateIdentifier _identifierGenerator;
    private readonly IMaterializedViewsReadContext _readContext;

    /// <summary>
    /// Items to enqueue at the next AcceptChanges. Lazy creates the set only on first use. Because
    /// of the comparer, adding an item equal to one already buffered leaves the first one in place.
    /// </summary>
    private readonly Lazy<HashSet<IBalloonNotificationItem>> _newNotifications = new(() =>
        new HashSet<IBalloonNotificationItem>(new CompareNotificationsByTypeAndDataId())
    );

    /// <summary>
    /// Items whose dismissal is published at the next AcceptChanges. The same comparer collapses
    /// repeated removals of one item into a single dismiss message.
    /// </summary>
    private readonly Lazy<HashSet<IBalloonNotificationItem>> _removedNotifications = new(() =>
        new HashSet<IBalloonNotificationItem>(new CompareNotificationsByTypeAndDataId())
    );

    public BalloonNotificationsEventsObserver(
        UserProfile userProfile,
        IViewRepositoryOptions viewRepositoryOptions,
        IBalloonNotificationsQueue balloonNotifications,
        IPublishMessage messageBus,
        IGenerateIdentifier identifierGenerator,
        ILoggerFactory loggerFactory,
        IMaterializedViewsReadContext readContext) : base(viewRepositoryOptions, userProfile, loggerFactory.CreateLogger("BalloonNotifications.EventsObserver"))
    {
        _userProfile = userProfile;
        _balloonNotifications = balloonNotifications;
        _messageBus = messageBus;
        _identifierGenerator = identifierGenerator;
        _readContext = readContext;
    }

    /// <summary>
    /// Builds the comment balloon from the event's issue, author and comment ids and from the
    /// notification's id and time. Its own identifier comes from the injected generator.
    /// </summary>
    protected override void OnCommentNotificationReceived(UserNotificationCreatedV1 notification, CommentNotificationData data)
    {
        HandleNewNotification(
            new IssueCommentReceivedNotification(
                _identifierGenerator.Next(),
                data.IssueId,
                data.AuthorUserId,
                data.CommentId,
                notification.Id,
                notification.OccuredAt
            )
        );
    }

    /// <summary>
    /// Built from the same event fields as the received case. HandleRemovedNotification then either
    /// cancels an equal pending item or queues a dismissal. The fresh identifier here comes from
    /// the static EntityIdentifiers.Generator.
    /// </summary>
    protected override void OnCommentNotificationRemoved(UserNotificationCreatedV1 removed, CommentNotificationData data)
    {
        var notification = new IssueCommentReceivedNotification(
            EntityIdentifiers.Generator.Next(),
            data.IssueId,
            data.AuthorUserId,
            data.CommentId,
            removed.Id,
            removed.OccuredAt
        );
        HandleRemovedNotification(notification);
    }

    /// <summary>
    /// The ping balloon carries the issue and author ids but no comment id.
    /// </summary>
    protected override void OnPingNotificationReceived(UserNotificationCreatedV1 notification, PingNotificationData data)
    {
        HandleNewNotification(
            new IssuePingReceivedNotification(
                EntityIdentifiers.Generator.Next(),
                data.IssueId,
                data.AuthorUserId,
                notification.Id,
                notification.OccuredAt
            )
        );
    }

    /// <summary>
    /// Mirrors OnPingNotificationReceived so the removal is built from the same fields.
    /// </summary>
    protected override void OnPingNotificationRemoved(UserNotificationCreatedV1 removed, PingNotificationData data)
    {
        var notification = new IssuePingReceivedNotification(
            EntityIdentifiers.Generator.Next(),
            data.IssueId,
            data.AuthorUserId,
            removed.Id,
            removed.OccuredAt
        );
        HandleRemovedNotification(notification);
    }

    /// <summary>
    /// Review notifications follow the same received/removed pairing as pings.
    /// </summary>
    protected override void OnIssueMovedToReviewNotificationReceived(UserNotificationCreatedV1 notification, IssueMovedToReviewNotificationData data)
    {
        HandleNewNotification(
            new IssueMovedToReviewNotification(
                EntityIdentifiers.Generator.Next(),
                data.IssueId,
                data.AuthorUserId,
                notification.Id,
                notification.OccuredAt
            )
        );
    }

    /// <summary>
    /// Mirrors OnIssueMovedToReviewNotificationReceived.
    /// </summary>
    protected override void OnIssueMovedToReviewNotificationRemoved(UserNotificationCreatedV1 removed, IssueMovedToReviewNotificationData data)
    {
        var notification = new IssueMovedToReviewNotification(
            EntityIdentifiers.Generator.Next(),
            data.IssueId,
            data.AuthorUserId,
            removed.Id,
            removed.OccuredAt
        );
        HandleRemovedNotification(notification);
    }

    protected override void OnCommentReactionNotificationReceived(UserNotificationCreatedV1 notification, CommentReactionNotificationData data)
    {
        // The boolean returned by TryParse is not checked, so an unparsed reaction string still
        // produces a notification carrying whatever value TryParse left in reactionType.
        ReactionType.TryParse(data.ReactionType, out var reactionType);
        var added = new IssueCommentReactionAddedNotification(
            _identifierGenerator.Next(),
            data.IssueId,
            data.CommentId,
            data.ReactionUserId,
            reactionType,
            notification.Id,
            notification.OccuredAt
        );
        HandleNewNotification(added);
    }

    protected override void OnCommentReactionNotificationRemoved(UserNotificationCreatedV1 removed, CommentReactionNotificationData data)
    {
        // Parsed the same way as in the received case, so both sides build the item from the same
        // reaction value.
        ReactionType.TryParse(data.ReactionType, out var reactionType);
        var notification = new IssueCommentReactionAddedNotification(
            _identifierGenerator.Next(),
            data.IssueId,
            data.CommentId,
            data.ReactionUserId,
            reactionType,
            removed.Id,
            removed.OccuredAt
        );
        HandleRemovedNotification(notification);
    }

    /// <summary>
    /// Issues created from starred messages produce no balloon.
    /// </summary>
    protected override void OnIssueFromStarredMessageCreated(IssueFromStarredMessageCreated data)
    {
    }

    /// <summary>
    /// Reverting an issue creation looks up the matching received-notification view row. If none
    /// exists, nothing is buffered. Otherwise the row's Id, not the issue id, is passed to the
    /// new-issue notification that gets removed.
    /// </summary>
    public void Revert(Domain.Issues.Events.IssueCreated.IssueCreatedV3 issueCreated)
    {
        var read = _readContext.View<IssueReceivedNotificationView>().FirstOrDefault(x => x.IssueId == issueCreated.Id.Value);
        if (read is null)
            return;

        var balloonNotification = new TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NewIssueReceived.NewIssueReceivedNotification(
            EntityIdentifiers.Generator.Next(),
            read.Id,
            issueCreated.OccuredAt
        );

        HandleRemovedNotification(balloonNotification);
    }

    public void Revert(IssueReceivedNotificationCreatedV3 domainEvent)
    {
        // Only notifications addressed to this profile's user are reverted; others return without
        // touching the buffers.
        if (domainEvent.AssigneeId != _userProfile.UserId)
            return;

        var balloonNotification = new TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NewIssueReceived.NewIssueReceivedNotification(
            EntityIdentifiers.Generator.Next(),
            domainEvent.Id,
            domainEvent.OccuredAt
        );

        HandleRemovedNotification(balloonNotification);
    }

    /// <summary>
    /// Activation shows the new-issue balloon, but only when the assignee is the current user.
    /// </summary>
    public void When(IssueReceivedNotificationActivatedV1 domainEvent)
    {
        if (domainEvent.AssigneeId != _userProfile.UserId)
            return;

        var balloonNotification = new TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NewIssueReceived.NewIssueReceivedNotification(
            EntityIdentifiers.Generator.Next(),
            domainEvent.Id,
            domainEvent.OccuredAt
        );

        HandleNewNotification(balloonNotification);
    }

    /// <summary>
    /// Unlike activation, there is no assignee check here, so every dismissed notification is
    /// routed to HandleRemovedNotification.
    /// </summary>
    public void When(IssueReceivedNotificationDismissedV1 domainEvent)
    {
        var balloonNotification = new TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NewIssueReceived.NewIssueReceivedNotification(
            EntityIdentifiers.Generator.Next(),
            domainEvent.Id,
            domainEvent.OccuredAt
        );

        HandleRemovedNotification(balloonNotification);
    }

    /// <summary>
    /// Snoozing removes the balloon the same way dismissal does, also without a user check.
    /// </summary>
    public void When(IssueReceivedNotificationSnoozedV1 domainEvent)
    {
        var balloonNotification = new TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NewIssueReceived.NewIssueReceivedNotification(
            EntityIdentifiers.Generator.Next(),
            domainEvent.Id,
            domainEvent.OccuredAt
        );

        HandleRemovedNotification(balloonNotification);
    }

    /// <summary>
    /// A reminder balloon is shown only for the current user's reminders, and it carries the
    /// activation time.
    /// </summary>
    public void When(Domain.Issues.Events.IssueReminderSet.IssueReminderActivatedV1 domainEvent)
    {
        if (domainEvent.UserId != _userProfile.UserId)
            return;

        var balloonNotification = new TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueReminderActivatedNotification.IssueReminderActivatedNotification(
            EntityIdentifiers.Generator.Next(),
            domainEvent.IssueId,
            domainEvent.UserId,
            domainEvent.ActivatedAt,
            domainEvent.OccuredAt
        );

        HandleNewNotification(balloonNotification);
    }

    /// <summary>
    /// Reverting an activation removes the balloon under the same user check as When.
    /// </summary>
    public void Revert(Domain.Issues.Events.IssueReminderSet.IssueReminderActivatedV1 domainEvent)
    {
        if (domainEvent.UserId != _userProfile.UserId)
            return;

        var balloonNotification = new TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueReminderActivatedNotification.IssueReminderActivatedNotification(
            EntityIdentifiers.Generator.Next(),
            domainEvent.IssueId,
            domainEvent.UserId,
            domainEvent.ActivatedAt,
            domainEvent.OccuredAt
        );

        HandleRemovedNotification(balloonNotification);
    }

    /// <summary>
    /// Deactivation builds the same notification class with DeactivatedAt in place of ActivatedAt
    /// and applies no user check.
    /// </summary>
    public void When(Domain.Issues.Events.IssueReminderSet.IssueReminderDeactivatedV1 domainEvent)
    {
        var balloonNotification = new TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueReminderActivatedNotification.IssueReminderActivatedNotification(
            EntityIdentifiers.Generator.Next(),
            domainEvent.IssueId,
            domainEvent.UserId,
            domainEvent.DeactivatedAt,
            domainEvent.OccuredAt
        );

        HandleRemovedNotification(balloonNotification);
    }

    /// <summary>
    /// Nothing is sent here; the item waits in the buffer until AcceptChanges.
    /// </summary>
    private void HandleNewNotification(IBalloonNotificationItem notification)
    {
        _newNotifications.Value.Add(notification);
    }

    /// <summary>
    /// Order matters. If an item is added and then removed before AcceptChanges, both sets end
    /// empty, so no balloon and no dismissal go out. If the removal comes first and the add after,
    /// the item sits in both sets, so AcceptChanges both enqueues it and publishes its dismissal.
    /// </summary>
    private void HandleRemovedNotification(IBalloonNotificationItem notification)
    {
        if (_newNotifications.Value.Contains(notification))
            _newNotifications.Value.Remove(notification);
        else
            _removedNotifications.Value.Add(notification);
    }

    /// <summary>
    /// The base state is committed first. During reprocessing of past events nothing is buffered and
    /// no balloons are sent; otherwise the buffers are cleared once they are sent.
    /// </summary>
    public override void AcceptChanges()
    {
        base.AcceptChanges();

        // Returning here skips both sending and the clearing in the finally block.
        if (_isInReprocessingEventsMode)
            return;

        // The outer catch logs at Error any failure that escapes the per-item handlers, for
        // example during enumeration.
        try
        {
            // Each enqueue has its own try, so one failing item is logged at Warning and the
            // remaining items are still enqueued.
            foreach (var notification in _newNotifications.Value)
            {
                try
                {
                    _balloonNotifications.Enqueue(notification);
                }
                catch (Exception ex)
                {
                    Log.EnqueueNotificationFailed(Logger, notification, ex);
                }
            }

            // Removed items are only announced: the message carries the user id, the notification
            // type as a string and the data id.
            foreach (var notification in _removedNotifications.Value)
            {
                try
                {
                    // The notification type is converted with ToString before publishing, so the
                    // message holds a string rather than the type value itself.
                    _messageBus.Publish(new DismissBalloonNotificationByDataIdMessage(_userProfile.UserId, notification.NotificationType.ToString(), notification.NotificationDataId));
                }
                catch (Exception ex)
                {
                    Log.DismissNotificationFailed(Logger, notification, ex);
                }
            }
        }
        catch (Exception ex)
        {
            Log.SchedulingNotificationsFailed(Logger, ex);
        }
        finally
        {
            // Both buffers are cleared even after failures, so items that could not be sent are
            // dropped rather than retried at the next AcceptChanges.
            _newNotifications.Value.Clear();
            _removedNotifications.Value.Clear();
        }
    }

    /// <summary>
    /// Two items are equal only when they share runtime class, NotificationDataId and
    /// NotificationType. Equal items therefore always produce equal hash codes.
    /// </summary>
    private class CompareNotificationsByTypeAndDataId : IEqualityComparer<IBalloonNotificationItem>
    {
        public bool Equals(IBalloonNotificationItem? x, IBalloonNotificationItem? y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x == null)
                return false;

            if (y == null)
                return false;

            // Items of different classes never match, even when their type and data id are the
            // same.
            if (x.GetType() != y.GetType())
                return false;

            return x.NotificationDataId == y.NotificationDataId && x.NotificationType == y.NotificationType;
        }

        public int GetHashCode(IBalloonNotificationItem obj)
        {
            return HashCode.Combine(obj.NotificationDataId, obj.NotificationType);
        }
    }

    /// <summary>
    /// Holds one precompiled LoggerMessage delegate and its level per failure kind. All three use
    /// event id 0 and are told apart by name.
    /// </summary>
    private static class Log
    {
        private static readonly LogLevel _enqueueNotificationFailedLoggingLevel = LogLevel.Warning;
        private static readonly Action<ILogger, string, string, Exception?> EnqueueNotificationFailedMessage = LoggerMessage.Define<string, string>(_enqueueNotificationFailedLoggingLevel, new EventId(0, nameof(EnqueueNotificationFailed)), "Enqueue notification type {notificationType} with dataId {dataId} failed");

        public static void EnqueueNotificationFailed(ILogger logger, IBalloonNotificationItem notification, Exception exception)
        {
            // Checking IsEnabled first avoids the ToString call on the notification type when
            // Warning is disabled.
            if (!logger.IsEnabled(_enqueueNotificationFailedLoggingLevel))
                return;

            // With a null notification, both template values are passed as null instead of
            // throwing.
            EnqueueNotificationFailedMessage(logger, notification?.NotificationType.ToString(), notification?.NotificationDataId, exception);
        }

        private static readonly LogLevel _dismissNotificationFailedLoggingLevel = LogLevel.Warning;
        private static readonly Action<ILogger, string, string, Exception?> DismissNotificationFailedMessage = LoggerMessage.Define<string, string>(_dismissNotificationFailedLoggingLevel, new EventId(0, nameof(DismissNotificationFailed)), "Dismiss notification type {notificationType} with dataId {dataId} failed");

        public static void DismissNotificationFailed(ILogger logger, IBalloonNotificationItem notification, Exception exception)
        {
            if (!logger.IsEnabled(_dismissNotificationFailedLoggingLevel))
                return;

            DismissNotificationFailedMessage(logger, notification?.NotificationType.ToString(), notification?.NotificationDataId, exception);
        }

        private static readonly LogLevel _schedulingNotificationsFailedLoggingLevel = LogLevel.Error;
        private static readonly Action<ILogger, Exception?> SchedulingNotificationsFailedMessage = LoggerMessage.Define(_schedulingNotificationsFailedLoggingLevel, new EventId(0, nameof(SchedulingNotificationsFailed)), "Scheduling notifications failed");

        public static void SchedulingNotificationsFailed(ILogger logger, Exception exception)
        {
            // This message has no template values; only the exception is attached.
            if (!logger.IsEnabled(_schedulingNotificationsFailedLoggingLevel))
                return;

            SchedulingNotificationsFailedMessage(logger, exception);
        }
    }
}
