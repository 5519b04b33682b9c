/*
 * Two versions of an event that links a display name to a collaborator and its user. Both hold the
 * same three values and differ only in constructor parameter order. Each five-argument constructor
 * first chains to its three-argument constructor and then sets the event id and occurrence time
 * from the caller. Protected parameterless constructors leave the properties unset for
 * deserialization to fill.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Collaborators.Events;

/// <summary>
/// Links a display name to a collaborator. V1 takes the user id first and V2 takes the collaborator
/// id first, so positional calls differ between versions.
/// </summary>
public class CollaboratorDisplayNameAttachedV1 : DomainEvent
{
    public Id<User> CollaboratorUserId { get; private set; }
    public Id<Collaborator> CollaboratorId { get; private set; }
    public ICollaboratorDisplayName DisplayName { get; private set; }

    protected CollaboratorDisplayNameAttachedV1()
    {
    }

    /// <summary>
    /// Marking this obsolete makes new calls compile with a warning while existing V1 calls still
    /// build.
    /// </summary>
    [Obsolete("Use CollaboratorDisplayNameAttachedV2 instead")]
    public CollaboratorDisplayNameAttachedV1(Id<User> collaboratorUserId, Id<Collaborator> collaboratorId, ICollaboratorDisplayName displayName)
    {
        CollaboratorUserId = collaboratorUserId;
        CollaboratorId = collaboratorId;
        DisplayName = displayName;
    }
    [Obsolete("Use CollaboratorDisplayNameAttachedV2 instead")]
    public CollaboratorDisplayNameAttachedV1(Id<User> collaboratorUserId, Id<Collaborator> collaboratorId, ICollaboratorDisplayName displayName, long eventId, DateTime eventOccuredAt) : this(collaboratorUserId, collaboratorId, displayName)
    { 
        // The chained constructor has already set the three payload values, so only the base event
        // metadata is assigned here.
        EventId = eventId;
        OccuredAt = eventOccuredAt;
    }
}

public class CollaboratorDisplayNameAttachedV2 : DomainEvent
{
    public Id<User> CollaboratorUserId { get; private set; }
    public Id<Collaborator> CollaboratorId { get; private set; }
    public ICollaboratorDisplayName DisplayName { get; private set; }

    protected CollaboratorDisplayNameAttachedV2()
    {
    }

    /// <summary>
    /// The parameter order is swapped relative to V1, but the properties are assigned the same way,
    /// so both versions hold the same data.
    /// </summary>
    public CollaboratorDisplayNameAttachedV2(Id<Collaborator> collaboratorId, Id<User> collaboratorUserId, ICollaboratorDisplayName displayName)
    {
        CollaboratorUserId = collaboratorUserId;
        CollaboratorId = collaboratorId;
        DisplayName = displayName;
    }

    /// <summary>
    /// Takes the id and time explicitly instead of cloning them from another event.
    /// </summary>
    public CollaboratorDisplayNameAttachedV2(Id<Collaborator> collaboratorId, Id<User> collaboratorUserId, ICollaboratorDisplayName displayName, long eventId, DateTime eventOccuredAt) : this(collaboratorId, collaboratorUserId, displayName)
    { 
        EventId = eventId;
        OccuredAt = eventOccuredAt;
    }
}
