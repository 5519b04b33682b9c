/*
 * Adds nothing to BaseIssueNotificationDataProvider, and its constructor accepts any
 * ISimpleIssueNotificationItem, not only IssueMovedToReviewNotification.
 */
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueMovedToReview
{
    public class IssueMovedToReviewNotificationDataProvider : BaseIssueNotificationDataProvider<IssueMovedToReviewNotification>
    {
        public IssueMovedToReviewNotificationDataProvider(ISimpleIssueNotificationItem item)
            : base(item)
        {
        }
    }
}
