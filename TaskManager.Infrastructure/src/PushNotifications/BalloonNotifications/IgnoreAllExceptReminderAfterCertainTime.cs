/*
 * Decides whether a queued balloon is still worth showing. Reminders always are; any other type is
 * only if it was created within a window, five minutes by default.
 */
using TaskManager.Common;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications;

public class IgnoreAllExceptReminderAfterCertainTime : ICheckIfNotificationIsUpToDate
{
    private readonly TimeSpan _ignoreAfter;



    public IgnoreAllExceptReminderAfterCertainTime() : this(TimeSpan.FromMinutes(5))
    {
    }
    public IgnoreAllExceptReminderAfterCertainTime(TimeSpan ignoreAfter)
    {
        _ignoreAfter = ignoreAfter;
    }



    public bool IsUpToDate(IBalloonNotificationItem notification)
    {
        // the reminders should NOT time out
        // so if we have a "reminder" notification - we just return true
        if (notification.NotificationType == BalloonType.IssueReminder)
            return true;
            
            
        // The item must be strictly newer than now minus the window. With 5 minutes at 12:00 UTC,
        // an item from 11:56 passes and one from exactly 11:55 does not. CreatedAt must be UTC for
        // this comparison to hold.
        return notification.CreatedAt > ApplicationTime.UtcNow.Subtract(_ignoreAfter);
    }
}
