/*
 * Event that records a context's creation with a numeric PresetNum rather than a color string,
 * alongside the context id, owner id and name.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Contexts.Events.ContextCreated;

/// <summary>
/// Created new Context
/// </summary>
public class ContextCreatedV1 : DomainEvent
{
    public Id<Context> Id { get; protected set; }
    public Id<User> OwnerId { get; protected set; }
    public string Name { get; protected set; }
    public int PresetNum { get; protected set; }

    protected ContextCreatedV1()
    {
        
    }
    
    /// <summary>
    /// Use ContextCreatedV2 instead
    /// </summary>
    [Obsolete("Use ContextCreatedV2 instead")]
    public ContextCreatedV1(Id<Context> id, Id<User> ownerId, string name, int presetNum)
    {
        Id = id;
        OwnerId = ownerId;
        Name = name;
        PresetNum = presetNum;
    }
}
