/*
 * Records the int id generated for a notification within a notifications stream. Here the stream
 * id is exposed as IssueNotificationsId rather than Id, and no issue id is carried.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueNotifications.Events;

public class NotificationIdGeneratedV1 : DomainEvent
{
    public Id<IssueNotifications> IssueNotificationsId { get; private set; }
    public int NotificationId { get; private set; }

    protected NotificationIdGeneratedV1()
    {
    }

    public NotificationIdGeneratedV1(Id<IssueNotifications> notificationsId, int notificationId)
    {
        IssueNotificationsId = notificationsId;
        NotificationId = notificationId;
    }
}
