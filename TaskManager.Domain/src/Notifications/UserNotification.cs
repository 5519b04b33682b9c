/*
 * Generic event-sourced notification for one user, identified by a type string and given optional
 * string data at creation. The internal constructor, used by UserNotificationFactory, raises a
 * created event, and the other constructor rebuilds the aggregate from stored events. The data
 * dictionary is carried only by the created event and is not kept on the aggregate.
 */
using TaskManager.Common;
using TaskManager.Domain.UserNotifications.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Notifications;

public class UserNotification : EventSourcedEntity<UserNotification>, IAggregateRoot
{
    public override Id<UserNotification> Id { get; protected set; } = null!;
    public string NotificationType { get; protected set; } = null!;
    public Id<User> UserId { get; protected set; } = null!;
    public bool Dismissed { get; protected set; }

    internal UserNotification(string type, Id<UserNotification> id, Id<User> userId, IReadOnlyDictionary<string, string>? data)
    {
        Apply(new UserNotificationCreatedV1(id, type, userId, data));
    }

    public UserNotification(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    private void When(UserNotificationCreatedV1 created)
    {
        Id = created.Id;
        NotificationType = created.NotificationType;
        UserId = created.UserId;
    }

    /// <summary>
    /// Returns false once Dismissed is true, so only the first call applies the dismissed event.
    /// </summary>
    public bool Dismiss()
    {
        if (Dismissed)
            return false;
        Apply(new UserNotificationDismissedV1(Id));
        return true;
    }

    private void When(UserNotificationDismissedV1 dismissed)
    {
        Dismissed = true;
    }
}
