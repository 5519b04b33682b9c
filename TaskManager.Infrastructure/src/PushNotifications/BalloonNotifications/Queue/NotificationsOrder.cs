/*
 * Type priority list plus a stamp that identifies that list for query caching.
 */
namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

public class NotificationsOrder
{
    public BalloonType[] TypesOrder { get; internal set; }
    public string        Stamp      { get; internal set; }
}
