/*
 * Two versions of an event recording a changed display name and short name for a collaborator,
 * keyed by a collaborator id. V2 also carries the alias. In both, the constructor that sets the
 * values is private, and the only public constructor also takes a source event and copies its
 * common DomainEvent properties. Both public constructors are marked obsolete and point to
 * CollaboratorDisplayNameAttachedV2, so new code gets a compiler warning.
 */
using System;
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Collaborators.Events.CollaboratorDisplayNameChanged;

public class CollaboratorDisplayNameChangedV1 : DomainEvent
{
    protected CollaboratorDisplayNameChangedV1()
    {}

    /// <summary>
    /// Only reachable through the public constructor below, which always adds a source event.
    /// </summary>
    private CollaboratorDisplayNameChangedV1(Id<Collaborator> collaboratorId, string displayName, string shortName)
    {
        DisplayName = displayName;
        CollaboratorId = collaboratorId;
        ShortName = shortName;
    }

    [Obsolete("Use CollaboratorDisplayNameAttachedV2 instead")]
    public CollaboratorDisplayNameChangedV1(Id<Collaborator> collaboratorId, string displayName, string shortName, IDomainEvent sourceEvent) : this(collaboratorId, displayName, shortName)
    {
        CloneCommonProperties(sourceEvent);
    }

    public string DisplayName { get; protected set; }
    public string ShortName { get; protected set; }
    public Id<Collaborator> CollaboratorId { get; protected set; }
}

public class CollaboratorDisplayNameChangedV2 : DomainEvent
{
    protected CollaboratorDisplayNameChangedV2()
    {}

    /// <summary>
    /// Same as the V1 private constructor, with the alias added.
    /// </summary>
    private CollaboratorDisplayNameChangedV2(Id<Collaborator> collaboratorId, string displayName, string alias, string shortName)
    {
        DisplayName = displayName;
        CollaboratorId = collaboratorId;
        ShortName = shortName;
        Alias = alias;
    }

    [Obsolete("Use CollaboratorDisplayNameAttachedV2 instead")]
    public CollaboratorDisplayNameChangedV2(Id<Collaborator> collaboratorId, string displayName, string alias, string shortName, IDomainEvent sourceEvent) : this(collaboratorId, displayName, alias, shortName)
    {
        CloneCommonProperties(sourceEvent);
    }

    public string DisplayName { get; protected set; }
    public string Alias { get; protected set; }
    public string ShortName { get; protected set; }
    public Id<Collaborator> CollaboratorId { get; protected set; }
}
