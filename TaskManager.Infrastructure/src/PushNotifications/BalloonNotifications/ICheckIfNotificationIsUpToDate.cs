/*
 * Predicate reporting whether a queued balloon notification item is still up to date.
 */
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications;

public interface ICheckIfNotificationIsUpToDate
{
    bool IsUpToDate(IBalloonNotificationItem notification);
}
