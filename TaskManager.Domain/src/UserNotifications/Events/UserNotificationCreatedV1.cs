/*
 * First event of a UserNotification stream. It carries the id, type string, recipient and optional
 * data. The aggregate copies only the id, type and user, so Data exists only in this event. Data
 * is null for kinds built without any, such as UserBecameProTeamMember.
 */
using TaskManager.Common;
using TaskManager.Domain.Notifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.UserNotifications.Events;

public class UserNotificationCreatedV1 : DomainEvent, IInitializeStream
{
    protected UserNotificationCreatedV1() { }

    public UserNotificationCreatedV1(Id<UserNotification> id, string type, Id<User> userId, IReadOnlyDictionary<string, string>? data)
    {
        Id = id;
        NotificationType = type;
        UserId = userId;
        Data = data;
    }

    public string NotificationType { get; protected set; } = null!;
    public Id<UserNotification> Id { get; protected set; } = null!;
    public Id<User> UserId { get; protected set; } = null!;
    public IReadOnlyDictionary<string, string>? Data { get; protected set; }
}
