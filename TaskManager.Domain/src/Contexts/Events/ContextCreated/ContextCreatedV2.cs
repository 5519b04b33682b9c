/*
 * Creation event that Context's constructor applies. It carries the id, owner id, name and color,
 * and is marked with IInitializeStream.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Contexts.Events.ContextCreated;

/// <summary>
/// Created new Context
/// </summary>
public class ContextCreatedV2 : DomainEvent, IInitializeStream
{
    public Id<Context> Id { get; protected set; }
    public Id<User> OwnerId { get; protected set; }
    public string Name { get; protected set; }
    public string Color { get; protected set; }

    protected ContextCreatedV2()
    {
        
    }
    
    public ContextCreatedV2(
        Id<Context> id, 
        Id<User> ownerId, 
        string name, 
        string color)
    {
        // Copies values unchecked. Context validates id, owner and name before building this
        // event, but the color may be null.
        Id = id;
        OwnerId = ownerId;
        Name = name;
        Color = color;
    }
    
    public ContextCreatedV2(
        Id<Context> id, 
        Id<User> ownerId, 
        string name, 
        string color,
        IDomainEvent sourceEvent) : this(id, ownerId, name, color)
    {
        // Called after the four payload fields are set by the chained constructor.
        CloneCommonProperties(sourceEvent);
    }
}
