/*
 * Dismissed event carrying only the notification id and marked IRemoveStream. The aggregate's
 * handler sets Dismissed, so a second Dismiss raises nothing.
 */
using TaskManager.Common;
using TaskManager.Domain.Notifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.UserNotifications.Events;

public class UserNotificationDismissedV1 : DomainEvent, IRemoveStream
{
    protected UserNotificationDismissedV1() { }

    public UserNotificationDismissedV1(Id<UserNotification> id)
    {
        Id = id;
    }

    public Id<UserNotification> Id { get; protected set; } = null!;
}
