/*
 * Earlier dismissed event holding the owner id, collaborator id and dismissal time but no
 * notification id. The Obsolete attribute points new code to V2, which is the only dismissed event
 * the aggregate here handles.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Notifications.Events;

public class CollaboratorConvertedNotificationDismissedV1 : DomainEvent
{
    public Id<User> OwnerUserId { get; protected set; } = null!;
    public Id<Collaborator> CollaboratorId { get; protected set; } = null!;
    public DateTime DismissedAt { get; protected set; }

    protected CollaboratorConvertedNotificationDismissedV1() { }

    [Obsolete("Use CollaboratorConvertedNotificationDismissedV2 instead")]
    public CollaboratorConvertedNotificationDismissedV1(Id<User> ownerUserId, Id<Collaborator> collaboratorId, DateTime dismissedAt)
    {
        OwnerUserId = ownerUserId;
        CollaboratorId = collaboratorId;
        DismissedAt = dismissedAt;
    }
}
