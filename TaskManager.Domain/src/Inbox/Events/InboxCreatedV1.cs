/*
 * Event that records a new inbox's id and its owner's id. The Inbox constructor applies it as the
 * new inbox's first event, and Inbox.When copies both ids back when the stream is replayed.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Inbox.Events;

public class InboxCreatedV1 : DomainEvent, IInitializeStream
{
    public Id<Inbox> Id { get; protected set; }
    public Id<User> OwnerId { get; protected set; }

    protected InboxCreatedV1() { }

    public InboxCreatedV1(Id<Inbox> id, Id<User> ownerId)
    {
        Id = id;
        OwnerId = ownerId;
    }
}
