/*
 * Queued balloon notification item for a comment received on an issue. It carries the issue,
 * comment and author ids, and its balloon type is fixed to CommentReceived. The setters are
 * protected, so values come from the constructor or from subclasses.
 */
using System;
using TaskManager.Common;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Notifications;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueCommentReceived
{
    public class IssueCommentReceivedNotification : BalloonNotificationItem, ISimpleIssueNotificationItem
    {
        public Id<Issue> IssueId { get; protected set; }
        public Id<Comment> CommentId { get; protected set; }
        public Id<User> AuthorUserId { get; protected set; }

        /// <summary>
        /// authorUserId precedes commentId here, unlike in IssueCommentReactionAddedNotification,
        /// so positional calls must follow this order.
        /// </summary>
        public IssueCommentReceivedNotification(long id, Id<Issue> issueId, Id<User> authorUserId, Id<Comment> commentId, Id<UserNotification> notificationId, DateTime createdAt)
            : base(id, BalloonType.CommentReceived, notificationId, createdAt)
        {
            IssueId = issueId;
            CommentId = commentId;
            AuthorUserId = authorUserId;
        }
    }
}
