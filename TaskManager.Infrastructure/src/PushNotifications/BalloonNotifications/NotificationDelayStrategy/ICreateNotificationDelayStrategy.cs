/*
 * Picks the IProvideNotificationDelayStrategy to apply to a given balloon notification item.
 */
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NotificationDelayStrategy;

public interface ICreateNotificationDelayStrategy
{
    IProvideNotificationDelayStrategy CreateFor(IBalloonNotificationItem item);
}
