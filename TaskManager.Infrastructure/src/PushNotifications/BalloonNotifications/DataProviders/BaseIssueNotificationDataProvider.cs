/*
 * Shared builder for balloon notifications about an issue. Given an item with an issue id and an
 * optional author user id, Execute reads the author's collaborator entry and alias and the issue's
 * id and title from materialized views. It then assembles a BalloonNotification whose Data carries
 * the issue and author details. Subclasses only fix the item type, and the database connection
 * parameter is not read here.
 */
using System.Data;
using System.Linq;
using TaskManager.Common;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Users.Views;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders
{
    public abstract class BaseIssueNotificationDataProvider<T> : NotificationDataProvider<T> where T : ISimpleIssueNotificationItem
    {
        /// <summary>
        /// Held as the interface rather than T, so a subclass constructor can pass any
        /// ISimpleIssueNotificationItem regardless of T.
        /// </summary>
        private readonly ISimpleIssueNotificationItem _item;

        protected BaseIssueNotificationDataProvider(ISimpleIssueNotificationItem item)
        {
            _item = item;
        }

        public override BalloonNotification Execute(IMaterializedViewsReadContext context, IDbConnection db)
        {
            CollaboratorViewItem author = null;
            string authorAlias = null;

            // Author lookups run only when an author id is specified; otherwise both stay null and
            // Data.Author ends up null.
            if (Id.IsSpecified(_item.AuthorUserId))
            {
                // A missing collaborator row leaves author null, which also drops the alias from
                // the payload even when an alias was found.
                author = context.View<CollaboratorViewItem>().FirstOrDefault(x => x.UserId == _item.AuthorUserId.Value);
                authorAlias = context.View<UsersAliasesView>().FirstOrDefault(x => x.UserId == _item.AuthorUserId.Value)?.Alias;
            }

            var issue = context.View<IssueDetailsView>().Where(x => x.Id == _item.IssueId.Value).Select(x => new
                {
                    Id = x.Id,
                    Title = x.Title
                }).FirstOrDefault();

            // If the issue is absent from the details view, no notification is produced and the
            // caller receives null.
            if (issue == null)
                return null;

            // AuthorUserId is the item's id as a string even when no author was specified or
            // found.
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
                        : null
                }
            };
        }
    }
}
