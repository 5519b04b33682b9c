/*
 * User-scoped message carrying one numeric notification id, which is read-only once the
 * constructor sets it.
 */
namespace TaskManager.Common.Messaging
{
    public class DismissBalloonNotificationByIdMessage: UserScopedMessage
    {
        public long NotificationId { get; }

        public DismissBalloonNotificationByIdMessage(string userId, long notificationId) : base(userId)
        {
            NotificationId = notificationId;
        }
    }
}
