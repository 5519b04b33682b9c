/*
 * Event that records a context's color being changed. It holds the context id, the acting user's
 * id and the color string, which Context.SetColor fills from its arguments.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Contexts.Events.ContextColorSet;

/// <summary>
/// Set the Color (previously ContextColorSet - Predefined Color)
/// </summary>
public class ContextColorSetV1 : DomainEvent
{
    public Id<Context> Id { get; protected set; }
    public Id<User> CollaboratorId { get; protected set; }
    public string Color { get; protected set; }

    protected ContextColorSetV1()
    {
        
    }
    
    /// <summary>
    /// Copies the three values as given, so a null or empty color is stored unchanged.
    /// </summary>
    public ContextColorSetV1(Id<Context> id, Id<User> collaboratorUserId, string color)
    {
        Id = id;
        CollaboratorId = collaboratorUserId;
        Color = color;
    }
    
    /// <summary>
    /// Runs the main constructor first, so the payload is set before CloneCommonProperties runs
    /// with sourceEvent.
    /// </summary>
    public ContextColorSetV1(Id<Context> id, Id<User> collaboratorUserId, string color, IDomainEvent sourceEvent)
        : this(id, collaboratorUserId, color)
    {
        CloneCommonProperties(sourceEvent);
    }
}
