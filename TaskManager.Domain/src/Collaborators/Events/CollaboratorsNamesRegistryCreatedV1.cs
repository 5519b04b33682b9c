/*
 * Two creation events for a names registry. V1 records an owner user and its constructor is
 * obsolete. V2 records the registry's own id and is the event the registry applies in its
 * constructor to set Id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Collaborators.Events;

public class CollaboratorsNamesRegistryCreatedV1 : DomainEvent
{
    public Id<User> OwnerId { get; private set; }

    protected CollaboratorsNamesRegistryCreatedV1()
    {}

    [System.Obsolete("Use CollaboratorsNamesRegistryCreatedV2 instead")]
    public CollaboratorsNamesRegistryCreatedV1(Id<User> ownerId)
    {
        OwnerId = ownerId;
    }
}

/// <summary>
/// Implementing IInitializeStream marks this as an event that starts a stream.
/// </summary>
public class CollaboratorsNamesRegistryCreatedV2 : DomainEvent, IInitializeStream
{
    public Id<CollaboratorsNamesRegistry> Id { get; private set; }

    protected CollaboratorsNamesRegistryCreatedV2()
    {}

    public CollaboratorsNamesRegistryCreatedV2(Id<CollaboratorsNamesRegistry> id)
    {
        Id = id;
    }
    
    /// <summary>
    /// Also copies the common DomainEvent properties from the given event.
    /// </summary>
    public CollaboratorsNamesRegistryCreatedV2(Id<CollaboratorsNamesRegistry> id, IDomainEvent domainEvent) : this(id)
    {
        CloneCommonProperties(domainEvent);
    }
}
