using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders
{
    /// <summary>
    /// A read model query that builds the balloon for one queued notification item, or null when its
    /// data is gone. The query executor calls the provider's public Execute method.
    /// </summary>
    public interface IProvideNotificationItemData : IQuery<BalloonNotification>
    {
    }
}
