/*
 * Base for queued balloon items, holding the fields that the queues and checks read: numeric id,
 * data id, type and creation time.
 */
namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

public abstract class BalloonNotificationItem : IBalloonNotificationItem
{
    public long        Id                 { get; set; }
    public string      NotificationDataId { get; set; }
    public BalloonType NotificationType   { get; set; }
    public DateTime    CreatedAt          { get; set; }


    /// <summary>
    /// Protected, so items are created only through subclasses.
    /// </summary>
    protected BalloonNotificationItem(long id, BalloonType type, string notificationDataId, DateTime createdAt)
    {
        Id                 = id;
        NotificationDataId = notificationDataId;
        NotificationType   = type;
        CreatedAt          = createdAt;
    }
}
