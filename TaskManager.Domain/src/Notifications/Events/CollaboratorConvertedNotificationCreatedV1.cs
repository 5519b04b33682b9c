/*
 * Earlier created event for the collaborator-converted notification, carrying the owner and
 * collaborator ids but no notification id. The aggregate in this document only has a When handler
 * for V2, and the Obsolete attribute steers new code to it.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Notifications.Events;

public class CollaboratorConvertedNotificationCreatedV1 : DomainEvent
{
    public Id<User> OwnerUserId { get; protected set; } = null!;
    public Id<Collaborator> CollaboratorId { get; protected set; } = null!;
    protected CollaboratorConvertedNotificationCreatedV1() { }

    [Obsolete("Use CollaboratorConvertedNotificationCreatedV2 instead")]
    public CollaboratorConvertedNotificationCreatedV1(Id<User> ownerUserId, Id<Collaborator> collaboratorId)
    {
        OwnerUserId = ownerUserId;
        CollaboratorId = collaboratorId;
    }

}
