/*
 * Extends Enqueue with Peek and two removal calls: one by BalloonType plus data id, the other by
 * numeric notification id.
 */
using System.Collections.Generic;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

public interface IBalloonNotificationsQueue : IEnqueueBalloonNotifications
{
    void RemoveByDataId(BalloonType type, string notificationDataId);

    void RemoveByNotificationId(long notificationId);

    IBalloonNotificationItem Peek();
}
