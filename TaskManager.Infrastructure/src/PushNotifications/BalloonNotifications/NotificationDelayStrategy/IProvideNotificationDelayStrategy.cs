/*
 * Declares a synchronous, void delay step for a balloon notification item that can be interrupted
 * through its cancellation token.
 */
using System.Threading;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NotificationDelayStrategy;

public interface IProvideNotificationDelayStrategy
{
    void DelayNotification(IBalloonNotificationItem notification, CancellationToken cancellationToken);
}
