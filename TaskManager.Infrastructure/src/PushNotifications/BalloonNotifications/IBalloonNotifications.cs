/*
 * Declares an asynchronous push notification that a given BalloonNotification has changed.
 */
using System.Threading.Tasks;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications
{
    public interface IBalloonNotifications
    {
        Task NotificationChanged(BalloonNotification notification);
    }
}
