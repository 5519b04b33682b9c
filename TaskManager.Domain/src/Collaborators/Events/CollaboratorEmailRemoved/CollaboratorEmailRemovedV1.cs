/*
 * Two versions of the event saying that a collaborator's email was removed. V1 holds only the
 * collaborator id and its constructor is obsolete. V2 adds the user id and can copy the common
 * DomainEvent properties from another event.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorEmailRemoved;

public class CollaboratorEmailRemovedV1 : DomainEvent
{
    protected CollaboratorEmailRemovedV1()
    { }

    [Obsolete("Use CollaboratorEmailRemovedV2 instead")]
    public CollaboratorEmailRemovedV1(Id<Collaborator> collaboratorId)
    {
        CollaboratorId = collaboratorId;
    }

    public Id<Collaborator> CollaboratorId { get; protected set; }
}

public class CollaboratorEmailRemovedV2 : DomainEvent
{
    protected CollaboratorEmailRemovedV2()
    { }

    public CollaboratorEmailRemovedV2(Id<Collaborator> collaboratorId, Id<User> userId)
    {
        CollaboratorId = collaboratorId;
        UserId = userId;
    }

    public CollaboratorEmailRemovedV2(Id<Collaborator> collaboratorId, Id<User> userId, IDomainEvent domainEvent) : this(collaboratorId, userId)
    {
        CloneCommonProperties(domainEvent);
    }

    public Id<Collaborator> CollaboratorId { get; protected set; }

    public Id<User> UserId { get; protected set; }
}
