/*
 * Balloon item for a reminder that fired on an issue. Besides the base queue fields, it carries
 * the issue, the user and the time the reminder activated.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;


namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.IssueReminderActivatedNotification;

public class IssueReminderActivatedNotification:BalloonNotificationItem
{
    public Id<Issue> IssueId { get; protected set; }
    public Id<User>  UserId  { get; protected set; }
    public DateTime  ActivatedAt { get; protected set; }
    
    /// <summary>
    /// The type is fixed to IssueReminder and the data id is the issue id cast to string. A
    /// dismiss-by-data-id for that type and issue string therefore removes it, and the time-based
    /// up-to-date check never expires it.
    /// </summary>
    public IssueReminderActivatedNotification(long              id, 
                                               Id<Issue>        issueId,
                                               Id<User>         userId,
                                               DateTime         activatedAt,
                                               DateTime         createdAt) 
                               : base(id : id, 
                                      type : BalloonType.IssueReminder, 
                                      notificationDataId : (string)issueId, 
                                      createdAt : createdAt)
    {
        IssueId     = issueId;
        UserId      = userId;
        ActivatedAt = activatedAt;
    }
}
