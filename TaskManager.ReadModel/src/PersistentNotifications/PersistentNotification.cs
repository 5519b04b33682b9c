/*
 * Result shape pairing a persistent notification's id with its type.
 */
namespace TaskManager.ReadModel.PersistentNotifications
{
    public class PersistentNotification
    {
        public string NotificationId { get; set; }
        public string NotificationType { get; set; }
    }
}
