/*
 * Declares a balloon notification presenter. It offers a cancellable Refresh and two ways to
 * dismiss: by numeric notification id, or by notification type together with its data id string.
 */
using System.Threading;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications;

public interface IBalloonNotificationPresenter
{
    void Refresh(CancellationToken cancellationToken);

    void DismissNotificationByNotificationId(long notificationId);

    void DismissNotificationByDataId(BalloonType notificationType, string notificationDataId);
}
