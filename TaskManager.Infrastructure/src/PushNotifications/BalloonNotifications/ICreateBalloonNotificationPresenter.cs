/*
 * Factory that builds a balloon notification presenter for one UserProfile.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications;

public interface ICreateBalloonNotificationPresenter
{
    IBalloonNotificationPresenter Create(UserProfile profile);
}
