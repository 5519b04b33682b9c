/*
 * Turns one balloon notification item into a string; IDeserializeBalloonNotifications reads items
 * back from a TextReader.
 */
namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

public interface ISerializeBalloonNotifications
{
    string Serialize(IBalloonNotificationItem notification);
}
