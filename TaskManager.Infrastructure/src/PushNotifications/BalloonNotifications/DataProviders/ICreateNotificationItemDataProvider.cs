/*
 * Chooses the IProvideNotificationItemData that supplies data for a given queued balloon
 * notification item.
 */
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders;

public interface ICreateNotificationItemDataProvider
{
    IProvideNotificationItemData CreateFor(IBalloonNotificationItem item);
}
