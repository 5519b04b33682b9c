/*
 * Two versions of the event recording a collaborator's new email address. V1 carries only the
 * collaborator id and its constructor is obsolete. V2 also records the user id, and has a second
 * constructor that copies the common DomainEvent properties from an existing event.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorEmailChanged;

public class CollaboratorEmailChangedV1 : DomainEvent
{
    protected CollaboratorEmailChangedV1()
    { }

    [Obsolete("Use CollaboratorEmailChangedV2 instead")]
    public CollaboratorEmailChangedV1(Id<Collaborator> collaboratorId, string email)
    {
        CollaboratorId = collaboratorId;
        Email = email;
    }

    public Id<Collaborator> CollaboratorId { get; protected set; }
    public string Email { get; protected set; }
}

public class CollaboratorEmailChangedV2 : DomainEvent
{
    protected CollaboratorEmailChangedV2()
    {}

    public CollaboratorEmailChangedV2(Id<Collaborator> collaboratorId, Id<User> userId, string email)
    {
        UserId = userId;
        CollaboratorId = collaboratorId;
        Email = email;
    }

    /// <summary>
    /// Same values, plus the properties copied through CloneCommonProperties.
    /// </summary>
    public CollaboratorEmailChangedV2(Id<Collaborator> collaboratorId, Id<User> userId, string email, IDomainEvent domainEvent) : this(collaboratorId, userId, email)
    {
        CloneCommonProperties(domainEvent);
    }

    public Id<User> UserId { get; protected set; }
    public Id<Collaborator> CollaboratorId { get; protected set; }
    public string Email { get; protected set; }
}
