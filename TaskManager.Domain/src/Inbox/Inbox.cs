/*
 * Event-sourced inbox aggregate. A new inbox comes from the id-and-owner constructor, which checks
 * both ids and applies InboxCreatedV1. A stored inbox is rebuilt by the other constructor, which
 * hands its events and stream version to the base class. The private When methods map each event
 * type onto Id and OwnerId.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Inbox.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Inbox;

public class Inbox : EventSourcedEntity<Inbox>, IAggregateRoot
{
    private Id<User> OwnerId { get;  set; }

    public override Id<Inbox> Id { get; protected set; }

    /// <summary>
    /// Restores an inbox from its stored events. No id checks run here, so any validity comes from
    /// what was recorded.
    /// </summary>
    public Inbox(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    public Inbox(Id<Inbox> id, Id<User> ownerId)
    {
        Assert.True<ArgumentRequired>(global::TaskManager.Common.Id.IsSpecified(id), nameof(id));
        Assert.True<ArgumentRequired>(global::TaskManager.Common.Id.IsSpecified(ownerId), nameof(ownerId));

        Id = id;
        OwnerId = ownerId;
        Apply(new InboxCreatedV1(id, ownerId));
    }

    /// <summary>
    /// Always returns true. Nothing checks that the notification exists or is still undismissed, so
    /// calling this twice applies two events.
    /// </summary>
    public bool DismissNotification(Id<Notification> notificationId)
    {
        Apply(new InboxNotificationDismissedV1(notificationId));

        return true;
    }

    #region When

    private void When(InboxCreatedV1 @event)
    {
        Id = @event.Id;
        OwnerId = @event.OwnerId;
    }

    /// <summary>
    /// Replaying a dismissal leaves Id and OwnerId untouched, so the dismissal is held only in the
    /// event stream.
    /// </summary>
    private void When(InboxNotificationDismissedV1 @event)
    {
    }

    #endregion
}
