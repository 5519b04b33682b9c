/*
 * Queued balloon notification item for a ping received on an issue, holding the issue id and the
 * author user id, with its balloon type fixed to IssuePingReceived. Because it implements
 * ISimpleIssueNotificationItem, BaseIssueNotificationDataProvider can build its payload.
 */
using System;
using TaskManager.Common;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Notifications;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssuePingReceived
{
    public class IssuePingReceivedNotification : BalloonNotificationItem, ISimpleIssueNotificationItem
    {
        public Id<Issue> IssueId { get; protected set; }
        public Id<User> AuthorUserId { get; protected set; }

        public IssuePingReceivedNotification(long id, Id<Issue> issueId, Id<User> authorUserId, Id<UserNotification> userNotification, DateTime createdAt)
            : base(id, BalloonType.IssuePingReceived, userNotification, createdAt)
        {
            IssueId = issueId;
            AuthorUserId = authorUserId;
        }
    }
}
