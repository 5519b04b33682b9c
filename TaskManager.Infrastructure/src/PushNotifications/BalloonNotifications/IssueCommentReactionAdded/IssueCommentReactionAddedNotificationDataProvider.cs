/*
 * Builds the balloon payload telling a user that someone reacted to a comment on an issue. Execute
 * reads the author's collaborator row and alias, the issue's activity stream and the issue details
 * from the materialized views. It then wraps the issue id and title, the author and the reaction
 * type in a BalloonNotification. A missing author only empties the Author field, but a missing
 * issue drops the whole balloon.
 */
using System.Data;
using System.Linq;
using TaskManager.Common;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Issues.Models.Activities;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Users.Views;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueCommentReactionAdded
{
    /// <summary>
    /// Holds one queued notification from construction onward. Execute reads it but never changes
    /// it, so repeated calls run the same lookups.
    /// </summary>
    public class IssueCommentReactionAddedNotificationDataProvider : IProvideNotificationItemData<IssueCommentReactionAddedNotification>
    {
        /// <summary>
        /// The queued notification. Its ids key every view lookup, and its Id, NotificationType and
        /// NotificationDataId are copied onto the balloon.
        /// </summary>
        private readonly IssueCommentReactionAddedNotification _item;

        public IssueCommentReactionAddedNotificationDataProvider(IssueCommentReactionAddedNotification item)
        {
            _item = item;
        }

        /// <summary>
        /// Runs the lookups one after another against the read context. The author and alias
        /// queries come first, then the activity stream, then the issue. The result is null only
        /// when the issue row is absent.
        /// </summary>
        public BalloonNotification Execute(IMaterializedViewsReadContext context, IDbConnection db)
        {
            // The author lookup runs without an Id.IsSpecified check. When no collaborator row
            // matches, Author is null.
            var author = context.View<CollaboratorViewItem>().FirstOrDefault(x => x.UserId == _item.AuthorUserId.Value);
            // The alias is fetched independently of the author row. If the author is null, the
            // alias is dropped, because Alias is set only inside CollaboratorData.
            var authorAlias = context.View<UsersAliasesView>().FirstOrDefault(x => x.UserId == _item.AuthorUserId.Value)?.Alias;

            // CommentedAt is a bool. It tells whether the earliest CommentAdded activity on the
            // issue is this comment, and it is false when the issue has no comment activity.
            var commentedAt = context.View<IssueActivityStreamView>()
                                     .Where(r => r.IssueId == _item.IssueId.Value)
                                     .Select(r => r.Items)
                                     .FirstOrDefault()
                                     ?.OfType<CommentAddedActivity>()
                                     .OrderBy(r => r.Time)
                                     .Select(r => r.CommentId == _item.CommentId.Value)
                                     .FirstOrDefault() ?? false;
            // commentedAt is a local value already computed, so the projection simply carries it
            // along. Only Id and Title come from the first IssueDetailsView row whose Id matches.
            var issue = context.View<IssueDetailsView>().Where(x => x.Id == _item.IssueId.Value).Select(x => new
                {
                    Id = x.Id,
                    Title = x.Title,
                    CommentedAt = commentedAt
                }).FirstOrDefault();

            // A missing issue yields null, so no balloon is built.
            if (issue == null)
                return null;

            // Id here is the notification's own id, not the issue id. AuthorUserId is still sent
            // as a string even when Author is null, and Reaction passes ReactionType through
            // unchanged.
            return new BalloonNotification
            {
                Id = _item.Id.ToString(),
                Type = _item.NotificationType,
                DataId = _item.NotificationDataId,
                Data = new
                {
                    IssueId = issue.Id,
                    IssueTitle = issue.Title,
                    AuthorUserId = _item.AuthorUserId.ToString(),
                    Author = author != null
                        ? new CollaboratorData
                        {
                            Alias = authorAlias,
                            DisplayName = author.DisplayName,
                            ShortName = author.ShortName,
                            AvatarPath = author.AvatarPath,
                            AvatarVariant = author.AvatarVariant,
                            IsVirtualUser = author.IsVirtualUser,
                            UserId = author.UserId,
                            CollaboratorId = author.CollaboratorId,
                            Email = author.EmailAddress,
                            IsVerified = author.IsVerified,
                            InvitationProposalSnoozedAt = author.InvitationProposalSnoozedAt,
                            WasInvited = author.WasInvited,
                            IsRemoved = author.IsRemoved,
                            IsDeleted = author.IsDeleted
                        }
                        : null,
                    Reaction = _item.ReactionType
                }
            };
        }
    }
}
