/*
 * List-backed queue with no priority or age filter. Enqueue appends unless the same item is
 * already present, and Peek, unlike the database queue, removes the first item it returns.
 */
namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications.Queue;

public class InMemoryFifoNotificationsQueue:IBalloonNotificationsQueue, IEnqueueBalloonNotifications
{
    private readonly List<IBalloonNotificationItem> _items = new List<IBalloonNotificationItem>();


    public void Enqueue(IBalloonNotificationItem notification)
    {
        // Contains uses Equals, which the item classes here do not override, so only the very same
        // instance counts as a duplicate.
        if (_items.Contains(notification))
            return;
            
        _items.Add(notification);
    }

    public void RemoveByNotificationId(long id)
    {
        // SingleOrDefault throws if two items share the id.
        var item = _items.SingleOrDefault(x => x.Id.Equals(id));
        
        if(item != null)
            _items.Remove(item);
    }


    public void RemoveByDataId(BalloonType type, string notificationDataId)
    {
        // Removes every item that shares the type and data id.
        _items.RemoveAll(x => x.NotificationType == type && x.NotificationDataId == notificationDataId);
    }

    public IBalloonNotificationItem? Peek()
    {
        if (_items.Count == 0)
            return null;
            
            
        var dequeued = _items.First();
        _items.RemoveAt(0);

        return dequeued;
    }
}
