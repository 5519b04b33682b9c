/*
 * Delay strategy that returns at once, so no notification waits and the cancellation token is
 * ignored.
 */
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NotificationDelayStrategy;

public class NoDelayStrategy:IProvideNotificationDelayStrategy
{
    public void DelayNotification(IBalloonNotificationItem notification, CancellationToken cancellationToken)
    {
        
    }
}
