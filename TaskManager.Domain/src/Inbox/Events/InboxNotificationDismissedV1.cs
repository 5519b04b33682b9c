/*
 * Event holding only the id of a dismissed notification. Inbox.DismissNotification applies it, and
 * Inbox's matching When handler changes no state.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Inbox.Events;

public class InboxNotificationDismissedV1 : DomainEvent
{
    public Id<Notification> NotificationId { get; protected set; }

    protected InboxNotificationDismissedV1() { }

    public InboxNotificationDismissedV1(Id<Notification> notificationId)
    {
        NotificationId = notificationId;
    }
}
