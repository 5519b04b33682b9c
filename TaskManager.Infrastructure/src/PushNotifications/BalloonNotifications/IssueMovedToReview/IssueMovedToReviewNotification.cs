/*
 * Queued balloon notification item for an issue moved to review, holding the issue id and the
 * author user id, with its balloon type fixed to IssueMovedToReview. Because it implements
 * ISimpleIssueNotificationItem, BaseIssueNotificationDataProvider can build its payload.
 */
using System;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Notifications;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;
using TaskManager.Common;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueMovedToReview
{
    public class IssueMovedToReviewNotification : BalloonNotificationItem, ISimpleIssueNotificationItem
    {
        public Id<Issue> IssueId { get; protected set; }
        public Id<User> AuthorUserId { get; protected set; }

        public IssueMovedToReviewNotification(long id, Id<Issue> issueId, Id<User> authorUserId, Id<UserNotification> userNotification, DateTime createdAt)
            : base(id, BalloonType.IssueMovedToReview, userNotification, createdAt)
        {
            IssueId = issueId;
            AuthorUserId = authorUserId;
        }
    }
}
