/*
 * Builds the balloon notification for an activated issue reminder. Execute joins reminder
 * notifications with issue details on the issue id and keeps a reminder for the item's issue and
 * user that is activated and neither deactivated nor removed. It projects that reminder into an
 * IssueReminderNotification, which becomes the balloon's Data. The result is null when no such
 * reminder exists.
 */
using System.Linq;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Issues.Models;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueReminderActivatedNotification
{
    public class IssueReminderActivatedNotificationDataProvider : NotificationDataProvider<IssueReminderActivatedNotification>
    {
        private readonly IssueReminderActivatedNotification _item;

        public IssueReminderActivatedNotificationDataProvider(IssueReminderActivatedNotification item)
        {
            _item = item;
        }

        /// <summary>
        /// The database connection is not read; everything comes from the two materialized views.
        /// </summary>
        public override BalloonNotification Execute(IMaterializedViewsReadContext context, System.Data.IDbConnection db)
        {
            var issuesReminders = context.View<IssueReminderNotificationView>();

            var issuesDetails = context.View<IssueDetailsView>();

            // The inner join drops reminders whose issue is absent from the details view, and
            // ordering by ReminderSetAt before FirstOrDefault picks the earliest-set of several
            // matches. For CanBeResolved, a requester who is also this user counts any state but
            // Resolved, while anyone else counts only Open. So for an issue that is neither Open
            // nor Resolved, the requester sees true and another user sees false.
            var balloonNotification = issuesReminders.Join(issuesDetails,
                                                           reminderNotification => reminderNotification.IssueId,
                                                           issue => issue.Id,
                                                           (reminderNotification, issue) => new { reminderNotification, issue })
                                                     .OrderBy(ri => ri.reminderNotification.ReminderSetAt)
                                                     .Where(ri => ri.reminderNotification.IssueId == _item.IssueId.Value &&
                                                                  ri.reminderNotification.OwnerUserId == _item.UserId.Value &&
                                                                  ri.reminderNotification.ActivatedAt.HasValue &&
                                                                  ri.reminderNotification.DeactivatedAt.HasValue == false &&
                                                                  ri.reminderNotification.RemovedAt.HasValue == false)
                                                     .Select(ri => new IssueReminderNotification
                                                     {
                                                         IssueId = ri.reminderNotification.IssueId,
                                                         Title = ri.issue.Title,
                                                         RemindAt = ri.reminderNotification.ReminderDate,
                                                         ActivatedAt = ri.reminderNotification.ActivatedAt.Value,
                                                         CanBeResolved = ri.issue.RequesterId == _item.UserId.Value ? ri.issue.State != IssueState.Resolved : ri.issue.State == IssueState.Open
                                                     })
                                                     .FirstOrDefault();

            // Null tells the caller there is nothing to show for this item.
            if (balloonNotification == null)
                return null;

            return new BalloonNotification
            {
                Id = _item.Id.ToString(),
                Type = _item.NotificationType,
                Data = balloonNotification,
                DataId = _item.NotificationDataId
            };
        }
    }
}
