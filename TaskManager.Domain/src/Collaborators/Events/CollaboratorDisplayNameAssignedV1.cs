/*
 * Two versions of the event saying that a user was assigned a collaborator display name. V1 is
 * keyed by an owner user and its public constructor is obsolete. V2 is keyed by the registry id,
 * and the registry applies it both for new assignments and for transfers. Both versions expose
 * values only through private setters.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Collaborators.Events;

public class CollaboratorDisplayNameAssignedV1 : DomainEvent
{
    public Id<User> OwnerId { get ;private set; }
    public Id<User> CollaboratorUserId { get; private set; }
    public ICollaboratorDisplayName DisplayName { get; private set; }

    /// <summary>
    /// The protected parameterless constructor leaves every property unset.
    /// </summary>
    protected CollaboratorDisplayNameAssignedV1()
    {}

    [Obsolete("Use CollaboratorDisplayNameAssignedV2 instead")]
    public CollaboratorDisplayNameAssignedV1(Id<User> ownerId, Id<User> collaboratorUserId, ICollaboratorDisplayName displayName)
    {
        OwnerId = ownerId;
        CollaboratorUserId = collaboratorUserId;
        DisplayName = displayName;
    }
}

public class CollaboratorDisplayNameAssignedV2 : DomainEvent
{
    /// <summary>
    /// Identifies the registry stream this assignment belongs to.
    /// </summary>
    public Id<CollaboratorsNamesRegistry> RegistryId { get; private set; }
    public Id<User> CollaboratorUserId { get; private set; }
    public ICollaboratorDisplayName DisplayName { get; private set; }

    protected CollaboratorDisplayNameAssignedV2()
    {}

    public CollaboratorDisplayNameAssignedV2(Id<CollaboratorsNamesRegistry> registryId, Id<User> collaboratorUserId, ICollaboratorDisplayName displayName)
    {
        RegistryId = registryId;
        CollaboratorUserId = collaboratorUserId;
        DisplayName = displayName;
    }
    /// <summary>
    /// Same values, plus the common DomainEvent properties taken from the given event through
    /// CloneCommonProperties.
    /// </summary>
    public CollaboratorDisplayNameAssignedV2(Id<CollaboratorsNamesRegistry> registryId, Id<User> collaboratorUserId, ICollaboratorDisplayName displayName, IDomainEvent domainEvent)
        : this(registryId, collaboratorUserId, displayName)
    {
        CloneCommonProperties(domainEvent);
    }
}
