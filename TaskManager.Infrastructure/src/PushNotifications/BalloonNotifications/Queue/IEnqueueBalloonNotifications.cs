/*
 * Write-only side of the balloon queue that adds one notification item.
 */
namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

public interface IEnqueueBalloonNotifications
{
    void Enqueue(IBalloonNotificationItem notification);
}
