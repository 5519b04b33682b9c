/*
 * Keeps a PersistentNotificationsView row, keyed by notification id, only for user notifications
 * whose type is "UserBecameProTeamMember". Creating such a notification initializes its row and
 * reverting the creation removes it. Dismissal removes the row whatever the notification's type,
 * which for any other type targets a row that was never written.
 */
using TaskManager.Application;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.UserNotifications.Events;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.PersistentNotifications.Views;
using TaskManager.Domain.Notifications;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class PersistentNotificationsObserver : UserDomainEventsObserver<PersistentNotificationsObserver>
{
    /// <summary>
    /// Receives all inserts and removals of PersistentNotificationsView rows made by this observer.
    /// </summary>
    private readonly MaterializedViewProjectionWriter<PersistentNotificationsView> _writer;

    public PersistentNotificationsObserver(UserProfile userProfile,
        MaterializedViewProjectionWriter<PersistentNotificationsView> writer)
        : base(userProfile)
    {
        _writer = writer;
    }

    public void When(UserNotificationCreatedV1 notificationCreated)
    {
        // The comparison is an exact, case-sensitive string match; every other notification type
        // is not projected.
        if (notificationCreated.NotificationType != "UserBecameProTeamMember")
        {
            return;
        }

        _writer.Initialize<UserNotificationCreatedV1>(
            new PersistentNotificationViewById(notificationCreated.Id),
            (view, e) =>
            {
                view.NotificationId = (string)e.Id;
                view.NotificationType = e.NotificationType;
            },
            notificationCreated);
    }

    public void Revert(UserNotificationCreatedV1 notificationCreated)
    {
        // Applies the same type filter as When, so a revert only removes a row that When could
        // have created.
        if (notificationCreated.NotificationType != "UserBecameProTeamMember")
        {
            return;
        }

        _writer.Remove(new PersistentNotificationViewById(notificationCreated.Id), notificationCreated);
    }

    public void When(UserNotificationDismissedV1 notificationDismissed)
    {
        _writer.Remove(new PersistentNotificationViewById(notificationDismissed.Id), notificationDismissed);
    }

    /// <summary>
    /// Finds the single row of a notification; its ViewId and NotificationId are both the
    /// notification id string.
    /// </summary>
    private class PersistentNotificationViewById : IViewByIdSpecification<PersistentNotificationsView>
    {
        private readonly Common.Id<UserNotification> _notificationId;

        public PersistentNotificationViewById(Common.Id<UserNotification> notificationId)
        {
            _notificationId = notificationId;
            ViewId = new ViewId((string)_notificationId);
        }

        public System.Linq.Expressions.Expression<Func<PersistentNotificationsView, bool>> Expression =>
            view => view.NotificationId == _notificationId.Value;

        public ViewId ViewId { get; }
    }
}
