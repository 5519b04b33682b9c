/*
 * Supplies one fixed priority order, built once and shared, which the database queue turns into
 * its ORDER BY.
 */
namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

public class NotificationsPriority:IArrangeNotificationsPriority
{
    private static readonly NotificationsOrder Order;

    static NotificationsPriority()
    {
        // Earlier entries rank higher, and types not listed here, such as IssueReminder, sort
        // last.
        var types = new []{ 
                            BalloonType.NewMessageIssueProposal,
                            BalloonType.CloseIssueProposal,
                            BalloonType.MessageFlaggedIssueProposal,
                            BalloonType.IssueReceived, 
                            BalloonType.IssuePingReceived,
                            BalloonType.CommentReceived
                          };
        
        // The stamp is the names joined with dots, from NewMessageIssueProposal through
        // CommentReceived, so it changes whenever this list changes.
        var stamp = string.Join('.',types.Select(x => x.ToString()));

        Order = new NotificationsOrder()
                {
                    TypesOrder = types,
                    Stamp      = stamp
                };
    }

    public NotificationsOrder GetNotificationsOrder()
    {
        return Order;
    }
}
