/*
 * Event applied when a context is deleted, carrying the context id and the id of the user who
 * deleted it. It is marked with IRemoveStream.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Contexts.Events;

public class ContextDeletedV1 : DomainEvent, IRemoveStream
{
    public Id<Context> ContextId { get; protected set; }
    public Id<User> EditorId { get; protected set; }
    
    
    protected ContextDeletedV1()
    {
        
    }
        
    /// <summary>
    /// Context.Delete applies this event last, after one detach event per attached issue.
    /// </summary>
    public ContextDeletedV1(Id<Context> contextId, Id<User> editorId)
    {
        ContextId = contextId;
        EditorId = editorId;
    }
}
