/*
 * Turns a queued new-issue item into a balloon payload by looking up its matching
 * received-notification row in the materialized read views. The constructor stores the item, and
 * Execute uses it both to filter the view and to fill the balloon's identifying fields.
 */
using System.Data;
using System.Linq;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Issues.Views;


namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NewIssueReceived;

/// <summary>
/// Holds the notification item it was constructed with.
/// </summary>
public class NewIssueReceivedNotificationDataProvider : NotificationDataProvider<NewIssueReceivedNotification>
{
    /// <summary>
    /// Supplies the lookup key for Execute and the balloon's Id, Type and DataId.
    /// </summary>
    private readonly NewIssueReceivedNotification _item;
        
     
    public NewIssueReceivedNotificationDataProvider(NewIssueReceivedNotification  item)
    {
        _item  = item;
    }

    /// <summary>
    /// Builds the balloon from the active, not dismissed received-notification; returns null when
    /// there is none, so no balloon is shown.
    /// </summary>
    public override BalloonNotification Execute(IMaterializedViewsReadContext context, IDbConnection db)
    {
        // An inactive or dismissed row is treated the same as a missing one.
        var notification = context.View<IssueReceivedNotificationView>()
            .FirstOrDefault(x => x.Id == _item.IssueReceivedNotificationId.Value && x.IsActive && x.DismissedAt == null);

        if (notification == null)
            return null;

        // Id is the queue item's id as a string, while the view row's own id appears only inside
        // Data.
        return new BalloonNotification
        {
            Id = _item.Id.ToString(),
            Type = _item.NotificationType,
            DataId = _item.NotificationDataId,
            Data = new
            {
                IssueReceivedNotificationId = notification.Id,
                IssueId = notification.IssueId,
                IssueTitle = notification.IssueTitle,
                IssueReporterUserId = notification.IssueReporterUserId,
                AssigneeInvitationId = notification.AssigneeInvitationId,
                ActivatedAt = notification.ActivatedAt
            }
        };
    }
}
