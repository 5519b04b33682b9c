using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders
{
    /// <summary>
    /// The data provider for items of type T; the provider factory resolves it by the item's type.
    /// </summary>
    public interface IProvideNotificationItemData<T> : IProvideNotificationItemData where T : IBalloonNotificationItem
    {
    }
}
