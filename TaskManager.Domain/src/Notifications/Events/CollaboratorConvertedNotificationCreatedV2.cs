/*
 * Created event that starts a collaborator-converted notification stream, as marked by
 * IInitializeStream. It carries the notification id with the owner and collaborator ids. The
 * aggregate's constructor raises it, and its When handler copies all three into the aggregate.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Notifications.Events;

public class CollaboratorConvertedNotificationCreatedV2 : DomainEvent, IInitializeStream
{
    public Id<CollaboratorConvertedNotification> Id { get; protected set; } = null!;
    public Id<User> OwnerUserId { get; protected set; } = null!;
    public Id<Collaborator> CollaboratorId { get; protected set; } = null!;
    protected CollaboratorConvertedNotificationCreatedV2() { }

    public CollaboratorConvertedNotificationCreatedV2(Id<CollaboratorConvertedNotification> id, Id<User> ownerUserId, Id<Collaborator> collaboratorId)
    {
        Id = id;
        OwnerUserId = ownerUserId;
        CollaboratorId = collaboratorId;
    }

    /// <summary>
    /// Builds the same payload through the main constructor, then calls CloneCommonProperties to
    /// copy shared event properties from the given event onto this one.
    /// </summary>
    public CollaboratorConvertedNotificationCreatedV2(Id<CollaboratorConvertedNotification> id, Id<User> ownerUserId, Id<Collaborator> collaboratorId, IDomainEvent @event)
        : this(id, ownerUserId, collaboratorId)
    {
        CloneCommonProperties(@event);
    }
}
