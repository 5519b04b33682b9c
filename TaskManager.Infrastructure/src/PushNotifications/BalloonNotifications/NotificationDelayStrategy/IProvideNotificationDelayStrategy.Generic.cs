using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NotificationDelayStrategy;

/// <summary>
/// The delay strategy for items of type T; the strategy factory resolves it by the item's type.
/// </summary>
public interface IProvideNotificationDelayStrategy<T> : IProvideNotificationDelayStrategy where T : IBalloonNotificationItem
{
}
