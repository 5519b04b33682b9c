/*
 * Adds nothing to BaseIssueNotificationDataProvider, and its constructor accepts any
 * ISimpleIssueNotificationItem, not only IssuePingReceivedNotification.
 */
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssuePingReceived
{
    public class IssuePingReceivedNotificationDataProvider : BaseIssueNotificationDataProvider<IssuePingReceivedNotification>
    {
        public IssuePingReceivedNotificationDataProvider(ISimpleIssueNotificationItem item)
            : base(item)
        {
        }
    }
}
