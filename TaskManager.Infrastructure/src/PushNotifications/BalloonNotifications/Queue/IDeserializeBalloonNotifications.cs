/*
 * Reads one balloon notification item from a TextReader.
 */
using System.IO;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

public interface IDeserializeBalloonNotifications
{
    IBalloonNotificationItem Deserialize(TextReader data);
}
