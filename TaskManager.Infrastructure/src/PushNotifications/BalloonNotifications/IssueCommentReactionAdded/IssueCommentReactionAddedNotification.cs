/*
 * Queued balloon notification item for a reaction added to an issue comment. It records the issue,
 * the comment, the reacting author and the reaction type, and fixes its balloon type to
 * CommentReactionAdded through the base constructor. The setters are protected, so values come
 * only from the constructor or from subclasses.
 */
using System;
using TaskManager.Common;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Notifications;
using TaskManager.Domain.Reactions;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueCommentReactionAdded
{
    public class IssueCommentReactionAddedNotification : BalloonNotificationItem, ISimpleIssueNotificationItem
    {
        public Id<Issue> IssueId { get; protected set; }
        public Id<Comment> CommentId { get; protected set; }
        public Id<User> AuthorUserId { get; protected set; }
        public ReactionType ReactionType { get; protected set; }

        /// <summary>
        /// Argument order matters for positional calls: commentId comes before authorUserId here,
        /// the reverse of IssueCommentReceivedNotification.
        /// </summary>
        public IssueCommentReactionAddedNotification(long id, Id<Issue> issueId, Id<Comment> commentId, Id<User> authorUserId, ReactionType reactionType, Id<UserNotification> notificationId, DateTime createdAt)
            : base(id, BalloonType.CommentReactionAdded, notificationId, createdAt)
        {
            IssueId = issueId;
            CommentId = commentId;
            AuthorUserId = authorUserId;
            ReactionType = reactionType;
        }
    }
}
