/*
 * Supplies the NotificationsOrder that governs how balloon notifications are ordered.
 */
namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

public interface IArrangeNotificationsPriority
{
    NotificationsOrder GetNotificationsOrder();
}
