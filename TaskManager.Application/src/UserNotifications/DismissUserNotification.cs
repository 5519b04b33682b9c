/*
 * Dismisses one user notification by id. The command's ids are set only at construction. The
 * handler loads the notification, returns quietly if it does not exist, and saves it only when
 * Dismiss reports a change.
 */
using TaskManager.Common;
using TaskManager.Domain.Notifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UserNotifications
{
    public class DismissUserNotification : Command
    {
        public Id<UserNotification> NotificationId { get; }
        public Id<User> EditorId { get; }

        public DismissUserNotification(Id<UserNotification> notificationId, Id<User> editorId)
        {
            NotificationId = notificationId;
            EditorId = editorId;
        }
    }

    public class DismissUserNotificationHandler : IHandleCommand<DismissUserNotification>
    {
        private readonly IUserNotificationsRepository _notifications;

        public DismissUserNotificationHandler(IUserNotificationsRepository notifications)
        {
            _notifications = notifications;
        }

        public void Handle(DismissUserNotification command)
        {
            UserNotification notification = _notifications.GetById(command.NotificationId);
            // An unknown notification id is ignored rather than reported as an error.
            if (notification is null)
                return;
            // Dismiss returns whether the notification's state changed; a notification that did
            // not change is not written back.
            bool notificationChanged = notification.Dismiss();
            if (notificationChanged)
                _notifications.Save(notification, command);
        }
    }
}
