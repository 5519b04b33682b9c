/*
 * Two versions of the event saying that a user gave up a display name. V1 is keyed by an owner
 * user. V2 is keyed by the registry id, and the registry's handler removes the alias and the
 * user's display-name entry for it.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorDisplayNameReleased;

public class CollaboratorDisplayNameReleasedV1 : DomainEvent
{
    public Id<User> OwnerId { get; private set; }
    public Id<User> CollaboratorUserId { get; private set; }
    public ICollaboratorDisplayName DisplayName { get; private set; }

    protected CollaboratorDisplayNameReleasedV1()
    {}

    public CollaboratorDisplayNameReleasedV1(Id<User> ownerId, Id<User> collaboratorUserId, ICollaboratorDisplayName displayName)
    {
        OwnerId = ownerId;
        CollaboratorUserId = collaboratorUserId;
        DisplayName = displayName;
    }
}

/// <summary>
/// Emitted by ReleaseCollaboratorDisplayName only after checking that the alias belongs to
/// CollaboratorUserId.
/// </summary>
public class CollaboratorDisplayNameReleasedV2 : DomainEvent
{
    public Id<CollaboratorsNamesRegistry> RegistryId { get; private set; }
    public Id<User> CollaboratorUserId { get; private set; }
    public ICollaboratorDisplayName DisplayName { get; private set; }

    protected CollaboratorDisplayNameReleasedV2()
    {}

    public CollaboratorDisplayNameReleasedV2(Id<CollaboratorsNamesRegistry> registryId, Id<User> collaboratorUserId, ICollaboratorDisplayName displayName)
    {
        RegistryId = registryId;
        CollaboratorUserId = collaboratorUserId;
        DisplayName = displayName;
    }
    /// <summary>
    /// Also copies the common DomainEvent properties from the given event.
    /// </summary>
    public CollaboratorDisplayNameReleasedV2(Id<CollaboratorsNamesRegistry> registryId, Id<User> collaboratorUserId, ICollaboratorDisplayName displayName, IDomainEvent domainEvent)
        : this(registryId, collaboratorUserId, displayName)
    {
        CloneCommonProperties(domainEvent);
    }
}
