/*
 * Event-sourced aggregate for a notification that links an owner user to a collaborator and can be
 * dismissed once. State changes only through Apply. The creating constructor raises a V2 created
 * event, and the other constructor hands stored events and the stream version to the base class.
 * The private When overloads are where each event's data lands in the properties. Dismiss stamps
 * the dismissal with ApplicationTime.UtcNow.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Notifications.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Notifications;

public class CollaboratorConvertedNotification : EventSourcedEntity<CollaboratorConvertedNotification>, IAggregateRoot
{
    public override Id<CollaboratorConvertedNotification> Id { get; protected set; } = null!;
    public Id<User> OwnerUserId { get; protected set; } = null!;
    public Id<Collaborator> CollaboratorId { get; protected set; } = null!;
    /// <summary>
    /// Stays null until a dismissed event is applied, and Dismiss treats any value as already
    /// dismissed.
    /// </summary>
    public DateTime? DismissedAt { get; protected set; }

    public CollaboratorConvertedNotification(Id<CollaboratorConvertedNotification> id, Id<User> ownerUserId, Id<Collaborator> collaboratorId)
    {
        Apply(new CollaboratorConvertedNotificationCreatedV2(id, ownerUserId, collaboratorId));
    }

    public CollaboratorConvertedNotification(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    private void When(CollaboratorConvertedNotificationCreatedV2 notificationCreated)
    {
        Id = notificationCreated.Id;
        OwnerUserId = notificationCreated.OwnerUserId;
        CollaboratorId = notificationCreated.CollaboratorId;
    }

    /// <summary>
    /// Returns false and raises nothing once DismissedAt is set, so a repeat call leaves the stream
    /// unchanged; true means a dismissed event was applied.
    /// </summary>
    public bool Dismiss()
    {
        if (DismissedAt.HasValue)
            return false;
        Apply(new CollaboratorConvertedNotificationDismissedV2(Id, OwnerUserId, CollaboratorId, ApplicationTime.UtcNow));
        return true;
    }

    private void When(CollaboratorConvertedNotificationDismissedV2 collaboratorConvertedNotificationDismissed)
    {
        DismissedAt = collaboratorConvertedNotificationDismissed.DismissedAt;
    }
}
