/*
 * Dismissed event that the aggregate's Dismiss raises with ApplicationTime.UtcNow as DismissedAt.
 * Its When handler copies that time back, which makes later Dismiss calls return false. Besides
 * the notification id it repeats the owner and collaborator ids.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Notifications.Events;

public class CollaboratorConvertedNotificationDismissedV2 : DomainEvent
{
    public Id<CollaboratorConvertedNotification> Id { get; protected set; } = null!;
    public Id<User> OwnerUserId { get; protected set; } = null!;
    public Id<Collaborator> CollaboratorId { get; protected set; } = null!;
    public DateTime DismissedAt { get; protected set; }

    protected CollaboratorConvertedNotificationDismissedV2() { }

    public CollaboratorConvertedNotificationDismissedV2(Id<CollaboratorConvertedNotification> id, Id<User> ownerUserId, Id<Collaborator> collaboratorId, DateTime dismissedAt)
    {
        Id = id;
        OwnerUserId = ownerUserId;
        CollaboratorId = collaboratorId;
        DismissedAt = dismissedAt;
    }

    /// <summary>
    /// The chained constructor sets the payload first, and then CloneCommonProperties copies the
    /// shared properties from the given event.
    /// </summary>
    public CollaboratorConvertedNotificationDismissedV2(Id<CollaboratorConvertedNotification> id, Id<User> ownerUserId, Id<Collaborator> collaboratorId, DateTime dismissedAt, IDomainEvent @event)
        : this(id, ownerUserId, collaboratorId, dismissedAt)
    {
        CloneCommonProperties(@event);
    }
}
