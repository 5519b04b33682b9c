/*
 * Event that records a context's background being set: the context id, the acting user's id and
 * the background string, stored in a property spelled Backgound.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Contexts.Events.ContextBackgroundSet;

/// <summary>
/// Set the Background
/// </summary>
public class ContextBackgroundSetV1 : DomainEvent
{
    public Id<Context> Id { get; protected set; }
    public Id<User> CollaboratorId { get; protected set; }
    public string Backgound { get; protected set; }

    /// <summary>
    /// Because this constructor is protected, only a subclass or reflection can create an empty
    /// instance.
    /// </summary>
    protected ContextBackgroundSetV1()
    {
        
    }
    
    /// <summary>
    /// Use ContextColorSetV1 instead
    /// </summary>
    [Obsolete("Use ContextColorSetV1 instead")]
    public ContextBackgroundSetV1(Id<Context> id, Collaborator collaborator, string background)
    {
        Id = id;
        // Only the collaborator's UserId is kept. Collaborator must not be null, since its UserId
        // is read here.
        CollaboratorId = collaborator.UserId;
        Backgound = background;
    }
}
