/*
 * Turns user notification events into typed callbacks for a deriving observer. When and Revert
 * each switch on the notification's NotificationType string. They build a small immutable data
 * object from the notification's string Data entries through a Prepare method, then pass the
 * notification and that object to the matching abstract handler. A Prepare method returns null
 * when a required key is absent, and both entry points then log through Logger and skip the
 * handler. Exceptions thrown anywhere inside either switch, including inside a deriving handler,
 * are caught and logged, so they do not leave When or Revert.
 */
using System;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Common.Types;
using TaskManager.Domain.Reactions;
using TaskManager.Domain.Users;
using TaskManager.Domain.UserNotifications.Events;
using TaskManager.Extensions;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Views;
using Microsoft.Extensions.Logging;
// ReSharper disable UnusedMember.Global

namespace TaskManager.Infrastructure.DomainEventsObservers
{
    /// <summary>
    /// Routes UserNotificationCreatedV1 events to the abstract handler for their NotificationType;
    /// the handlers are the ones the deriving class overrides.
    /// </summary>
    public abstract class UserNotificationsObserver<T> : PolicyEventsObserver<T>
        where T : IObserveDomainEvent
    {
        /// <summary>
        /// Set once in the constructor and shared by When, Revert and deriving handlers; both entry
        /// points write their missing-data and error entries through it.
        /// </summary>
        protected ILogger Logger { get; }

        /// <summary>
        /// Passes userProfile and viewRepositoryOptions to the base constructor in the reverse of
        /// their order here; the logger is kept only by this class.
        /// </summary>
        protected UserNotificationsObserver(IViewRepositoryOptions viewRepositoryOptions, UserProfile userProfile, ILogger logger)
            : base(userProfile, viewRepositoryOptions)
        {
            Logger = logger;
        }

        /// <summary>
        /// Unknown notification types fall through the switch and are ignored without a log entry.
        /// </summary>
        public void When(UserNotificationCreatedV1 notification)
        {
            // Every exception is caught and logged, so one bad notification never stops event
            // processing.
            try
            {
                // A string switch compares ordinally and case-sensitively, so a type such as
                // "issuecommentcreated" matches no case and the notification is dropped without
                // any log entry.
                switch (notification.NotificationType)
                {
                    // Each case keeps its variables in its own braced block, so every case can
                    // reuse the name data without a clash.
                    case "IssueCommentCreated":
                    {
                        var data = PrepareCommentNotificationData(notification);
                        if (data == null)
                        {
                            // A notification missing a required key is logged and skipped rather
                            // than failing.
                            Logger.AllRequiredDataNotFoundInNotification(notification.Id, notification.NotificationType);
                            // This break leaves only the inner block; the outer break then ends
                            // the case.
                            break;
                        }
                        // Reached only when all three required comment keys are present; an
                        // exception thrown by the handler is caught below like any other.
                        OnCommentNotificationReceived(notification, data);
                    }
                    break;
                    // A ping needs author, issue and ping ids; with PingId absent, for example,
                    // PreparePingNotificationData returns null, the missing-data entry is logged
                    // and OnPingNotificationReceived is not called.
                    case "IssuePingCreated":
                    {
                        var data = PreparePingNotificationData(notification);
                        if (data == null)
                        {
                            Logger.AllRequiredDataNotFoundInNotification(notification.Id, notification.NotificationType);
                            break;
                        }
                        OnPingNotificationReceived(notification, data);
                    }
                    break;
                    case "IssueMovedToReview":
                    {
                        var data = PrepareIssueMovedToReviewNotificationData(notification);
                        if (data == null)
                        {
                            Logger.AllRequiredDataNotFoundInNotification(notification.Id, notification.NotificationType);
                            break;
                        }
                        OnIssueMovedToReviewNotificationReceived(notification, data);
                    }
                    break;
                    // Needs five keys, among them who wrote the comment and who reacted, so a
                    // partial reaction record is dropped with a log entry instead of reaching the
                    // handler.
                    case "IssueCommentReactionAdded":
                    {
                        var data = PrepareCommentReactionNotificationData(notification);
                        if (data == null)
                        {
                            Logger.AllRequiredDataNotFoundInNotification(notification.Id, notification.NotificationType);
                            break;
                        }
                        OnCommentReactionNotificationReceived(notification, data);
                    }
                    break;
                    // Unlike the other cases, this one builds its data object inline from one Data
                    // key and the notification's own UserId, and its handler gets only that
                    // object, not the notification.
                    case "IssueFromStarredMessageCreated":
                    {
                        // Reading UserId.Value comes before the key check, so a missing user id
                        // ends in the catch below rather than in the missing-data log.
                        var userId = notification.UserId.Value;
                        // IssueId is the only Data key this case needs.
                        if (!notification.Data.TryGetValue("IssueId", out var issueId))
                        {
                            Logger.AllRequiredDataNotFoundInNotification(notification.Id, notification.NotificationType);
                            break;
                        }
                        // Argument order matches the constructor, with the issue id first and the
                        // user id second.
                        OnIssueFromStarredMessageCreated(new IssueFromStarredMessageCreated(issueId, userId));
                    }
                    break;
                }
            }
            catch (Exception ex)
            {
                // The log entry carries the notification id and type along with the exception;
                // nothing here retries the notification.
                Logger.ErrorProcessingNotification(notification.Id, notification.NotificationType, ex);
            }
        }

        /// <summary>
        /// Reverts mirror When case by case; there is no case for IssueFromStarredMessageCreated,
        /// so reverting that type does nothing.
        /// </summary>
        public void Revert(UserNotificationCreatedV1 notification)
        {
            // Same catch-and-log shape as When, so an exception while undoing a notification does
            // not leave this method.
            try
            {
                // Each case rebuilds its data with the same Prepare method that When used, so for
                // an unchanged notification the Removed handler sees the same values the Received
                // handler did.
                switch (notification.NotificationType)
                {
                    case "IssueCommentCreated":
                    {
                        var data = PrepareCommentNotificationData(notification);
                        if (data == null)
                        {
                            Logger.AllRequiredDataNotFoundInNotification(notification.Id, notification.NotificationType);
                            break;
                        }
                        OnCommentNotificationRemoved(notification, data);
                    }
                    break;
                    case "IssuePingCreated":
                    {
                        var data = PreparePingNotificationData(notification);
                        if (data == null)
                        {
                            Logger.AllRequiredDataNotFoundInNotification(notification.Id, notification.NotificationType);
                            break;
                        }
                        OnPingNotificationRemoved(notification, data);
                    }
                    break;
                    case "IssueMovedToReview":
                    {
                        var data = PrepareIssueMovedToReviewNotificationData(notification);
                        if (data == null)
                        {
                            Logger.AllRequiredDataNotFoundInNotification(notification.Id, notification.NotificationType);
                            break;
                        }
                        OnIssueMovedToReviewNotificationRemoved(notification, data);
                    }
                    break;
                    case "IssueCommentReactionAdded":
                    {
                        var data = PrepareCommentReactionNotificationData(notification);
                        if (data == null)
                        {
                            Logger.AllRequiredDataNotFoundInNotification(notification.Id, notification.NotificationType);
                            break;
                        }
                        OnCommentReactionNotificationRemoved(notification, data);
                    }
                    break;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorProcessingNotification(notification.Id, notification.NotificationType, ex);
            }
        }

        /// <summary>
        /// Returns null when AuthorUserId, IssueId or PingId is missing; callers treat null as
        /// incomplete data.
        /// </summary>
        private static PingNotificationData PreparePingNotificationData(UserNotificationCreatedV1 notification)
        {
            // Keys are checked in order and the first missing one returns null; the caller's log
            // entry names only the notification id and type, not which key was absent.
            if (!notification.Data.TryGetValue("AuthorUserId", out var authorUserId))
            {
                return null;
            }
            if (!notification.Data.TryGetValue("IssueId", out var issueId))
            {
                return null;
            }
            if (!notification.Data.TryGetValue("PingId", out var pingId))
            {
                return null;
            }
            // All three strings are passed on unchanged; no id is parsed or checked here.
            return new PingNotificationData(authorUserId, issueId, pingId);
        }

        /// <summary>
        /// Requires only AuthorUserId and IssueId.
        /// </summary>
        private static IssueMovedToReviewNotificationData PrepareIssueMovedToReviewNotificationData(UserNotificationCreatedV1 notification)
        {
            // Example: Data holding only IssueId fails this first check and returns null, so When
            // logs missing data for that IssueMovedToReview notification.
            if (!notification.Data.TryGetValue("AuthorUserId", out var authorUserId))
            {
                return null;
            }
            if (!notification.Data.TryGetValue("IssueId", out var issueId))
            {
                return null;
            }
            return new IssueMovedToReviewNotificationData(authorUserId, issueId);
        }

        /// <summary>
        /// AuthorUserId, CommentId and IssueId are required; CommentText and Recording are
        /// optional.
        /// </summary>
        private static CommentNotificationData PrepareCommentNotificationData(UserNotificationCreatedV1 notification)
        {
            // The three required keys are checked before the optional ones, so a notification
            // missing CommentId returns null even when CommentText and Recording are present.
            if (!notification.Data.TryGetValue("AuthorUserId", out var authorUserId))
            {
                return null;
            }
            if (!notification.Data.TryGetValue("CommentId", out var commentId))
            {
                return null;
            }
            if (!notification.Data.TryGetValue("IssueId", out var issueId))
            {
                return null;
            }
            // A missing CommentText leaves the value null, which is then passed to the handler.
            notification.Data.TryGetValue("CommentText", out var commentText);
            // Starts false so that a notification without a Recording key yields a non-recording
            // comment.
            var recording = false;
            if (notification.Data.TryGetValue("Recording", out var recordingValue))
            {
                // A Recording value that bool.TryParse cannot read sets recording back to false,
                // so only "true" in any casing turns it on.
                bool.TryParse(recordingValue, out recording);
            }
            // commentText may be null here, while the three ids come from keys that were all
            // found.
            return new CommentNotificationData(authorUserId, commentId, issueId, commentText, recording);
        }

        /// <summary>
        /// Returns null unless all five keys are present, including who reacted and the reaction
        /// type.
        /// </summary>
        private static CommentReactionNotificationData PrepareCommentReactionNotificationData(UserNotificationCreatedV1 notification)
        {
            // The comment's author and the reacting user come from separate keys,
            // CommentAuthorUserId and ReactionUserId, rather than from a single AuthorUserId key
            // as in the other types.
            if (!notification.Data.TryGetValue("CommentAuthorUserId", out var commentAuthorUserId))
            {
                return null;
            }
            if (!notification.Data.TryGetValue("CommentId", out var commentId))
            {
                return null;
            }
            if (!notification.Data.TryGetValue("IssueId", out var issueId))
            {
                return null;
            }
            if (!notification.Data.TryGetValue("ReactionUserId", out var reactionUserId))
            {
                return null;
            }
            if (!notification.Data.TryGetValue("ReactionType", out var reactionType))
            {
                return null;
            }
            // ReactionType stays a string; nothing here maps it to another type or checks its
            // value.
            return new CommentReactionNotificationData(commentAuthorUserId, commentId, issueId, reactionUserId, reactionType);
        }

        /// <summary>
        /// Carries the raw string values from the notification data; ids are not parsed or
        /// validated here.
        /// </summary>
        protected class CommentNotificationData
        {
            /// <summary>
            /// All properties are get-only and set only by the constructor, so a handler cannot
            /// change the values it was given.
            /// </summary>
            public string AuthorUserId { get; }
            public string CommentId { get; }
            public string IssueId { get; }
            public string CommentText { get; }
            public bool Recording { get; }

            public CommentNotificationData(string authorUserId, string commentId, string issueId, string commentText, bool recording)
            {
                AuthorUserId = authorUserId;
                CommentId = commentId;
                IssueId = issueId;
                CommentText = commentText;
                Recording = recording;
            }
        }

        /// <summary>
        /// Immutable holder for a ping's author, issue and ping ids, built only by
        /// PreparePingNotificationData.
        /// </summary>
        protected class PingNotificationData
        {
            public string AuthorUserId { get; }
            public string IssueId { get; }
            public string PingId { get; }

            public PingNotificationData(string authorUserId, string issueId, string pingId)
            {
                AuthorUserId = authorUserId;
                IssueId = issueId;
                PingId = pingId;
            }
        }

        /// <summary>
        /// Holds just the author and the issue for a move to review.
        /// </summary>
        protected class IssueMovedToReviewNotificationData
        {
            public string IssueId { get; }
            public string AuthorUserId { get; }

            /// <summary>
            /// Takes the author first, unlike the property order above; the one call in
            /// PrepareIssueMovedToReviewNotificationData passes the values in this constructor
            /// order.
            /// </summary>
            public IssueMovedToReviewNotificationData(string authorUserId, string issueId)
            {
                AuthorUserId = authorUserId;
                IssueId = issueId;
            }
        }

        /// <summary>
        /// Built only when all five reaction keys were found, so none of its properties comes from
        /// a missing key.
        /// </summary>
        protected class CommentReactionNotificationData
        {
            public string CommentAuthorUserId { get; }
            public string CommentId { get; }
            public string IssueId { get; }
            public string ReactionUserId { get; }
            public string ReactionType { get; }

            public CommentReactionNotificationData(string commentAuthorUserId, string commentId, string issueId,
                string reactionUserId, string reactionType)
            {
                CommentAuthorUserId = commentAuthorUserId;
                CommentId = commentId;
                IssueId = issueId;
                ReactionUserId = reactionUserId;
                ReactionType = reactionType;
            }
        }

        /// <summary>
        /// Called from When after PrepareCommentNotificationData succeeds; a false Recording and a
        /// null CommentText are both possible inputs.
        /// </summary>
        protected abstract void OnCommentNotificationReceived(UserNotificationCreatedV1 notification,
            CommentNotificationData data);

        /// <summary>
        /// Called from Revert with data rebuilt the same way as for OnCommentNotificationReceived.
        /// </summary>
        protected abstract void OnCommentNotificationRemoved(UserNotificationCreatedV1 removed,
            CommentNotificationData data);

        /// <summary>
        /// Ping handlers get both the raw notification and its extracted ids; any exception they
        /// throw is caught and logged by When or Revert.
        /// </summary>
        protected abstract void OnPingNotificationReceived(UserNotificationCreatedV1 notification,
            PingNotificationData data);

        protected abstract void OnPingNotificationRemoved(UserNotificationCreatedV1 removed,
            PingNotificationData data);

        /// <summary>
        /// Called from When for the IssueMovedToReview type; its counterpart below is called from
        /// Revert.
        /// </summary>
        protected abstract void OnIssueMovedToReviewNotificationReceived(UserNotificationCreatedV1 removed,
            IssueMovedToReviewNotificationData data);

        protected abstract void OnIssueMovedToReviewNotificationRemoved(UserNotificationCreatedV1 removed,
            IssueMovedToReviewNotificationData data);

        /// <summary>
        /// Receives the reaction data only after all five keys were found; its Removed counterpart
        /// is reached from Revert.
        /// </summary>
        protected abstract void OnCommentReactionNotificationReceived(UserNotificationCreatedV1 notification,
            CommentReactionNotificationData data);

        protected abstract void OnCommentReactionNotificationRemoved(UserNotificationCreatedV1 removed,
            CommentReactionNotificationData data);

        /// <summary>
        /// Called only on creation; no removal handler exists for this notification type.
        /// </summary>
        protected abstract void OnIssueFromStarredMessageCreated(IssueFromStarredMessageCreated data);

        /// <summary>
        /// Unlike the other data types, this one takes its user id from the notification itself
        /// rather than from its Data entries.
        /// </summary>
        protected class IssueFromStarredMessageCreated
        {
            public string IssueId { get; }
            public string UserId { get; }

            /// <summary>
            /// Takes the issue id first, matching the order used at its one call site in When.
            /// </summary>
            public IssueFromStarredMessageCreated(string issueId, string userId)
            {
                IssueId = issueId;
                UserId = userId;
            }
        }
    }
}
