using TaskManager.Infrastructure.PushNotifications.BalloonNotifications.DataProviders;


namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.NewIssueReceived;

/// <summary>
/// Holds the notification item it was constructed with.
/// </summary>
public class NewIssueReceivedNotificationDataProvider : NotificationDataProvider<NewIssueReceivedNotification>
{
    private readonly NewIssueReceivedNotification _item;
        
     
    public NewIssueReceivedNotificationDataProvider(NewIssueReceivedNotification  item)
    {
        _item  = item;
    }
}
