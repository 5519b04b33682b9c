/*
 * Balloon item announcing a received issue, keyed by the IssueReceivedNotification id.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NewIssueReceived;

public class NewIssueReceivedNotification: BalloonNotificationItem
{
    public Id<IssueReceivedNotification> IssueReceivedNotificationId { get;  protected set; }


    /// <summary>
    /// The type is IssueReceived and the data id is the cast id string. The database queue uses
    /// that pair for duplicate checks and dismissal, and its peek query holds such rows back for 20
    /// seconds.
    /// </summary>
    public NewIssueReceivedNotification(long                             id, 
                                         Id<IssueReceivedNotification>    issueReceivedNotificationId, 
                                         DateTime                         createdAt)
                         : base(id, BalloonType.IssueReceived, (string)issueReceivedNotificationId, createdAt)
    {
        IssueReceivedNotificationId = issueReceivedNotificationId;
    }
}
