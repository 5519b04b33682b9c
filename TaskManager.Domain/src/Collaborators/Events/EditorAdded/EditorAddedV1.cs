/*
 * Event recording that an editor user was added to a collaborator belonging to another user.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Collaborators.Events.EditorAdded;

public class EditorAddedV1 : DomainEvent
{
    public Id<Collaborator> CollaboratorId { get; protected set; }
    public Id<User> CollaboratorUserId { get; protected set; }
    public Id<User> EditorUserId { get; protected set; }

    protected EditorAddedV1()
    {}

    public EditorAddedV1(Id<Collaborator> collaboratorId, Id<User> collaboratorUserId, Id<User> editorUserId)
    {
        CollaboratorId = collaboratorId;
        CollaboratorUserId = collaboratorUserId;
        EditorUserId = editorUserId;
    }

    /// <summary>
    /// Sets EventId and OccuredAt directly from the arguments instead of copying them from another
    /// event.
    /// </summary>
    public EditorAddedV1(Id<Collaborator> collaboratorId, Id<User> collaboratorUserId, Id<User> editorUserId, long eventId, DateTime occurredAt) : this(collaboratorId, collaboratorUserId, editorUserId) 
    {
        EventId = eventId;
        OccuredAt = occurredAt;
    }
}
