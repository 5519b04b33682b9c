/*
 * Event with only a protected, obsolete constructor, so no new instance is built here; its two ids
 * have protected setters.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorMarkedAsNotInitial;

public class CollaboratorMarkedAsNotInitialV1 : DomainEvent
{
    public Id<Collaborator> CollaboratorId { get; protected set; }
    public Id<User> CollaboratorUserId { get; protected set; }

    [Obsolete]
    protected CollaboratorMarkedAsNotInitialV1() {}
}
