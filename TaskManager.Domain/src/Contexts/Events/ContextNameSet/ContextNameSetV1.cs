/*
 * Event applied when the owner renames a context, holding the context id, the acting user's id and
 * the new name.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Contexts.Events.ContextNameSet;

public class ContextNameSetV1 : DomainEvent
{
    public Id<Context> Id { get; protected set; }
    public Id<User> CollaboratorId { get; protected set; }
    public string Name { get; protected set; }
    

    protected ContextNameSetV1()
    {
        
    }
    
    public ContextNameSetV1(Id<Context> id, Collaborator collaborator, string name)
    {
        Id = id;
        // Stores only the collaborator's UserId, so collaborator must not be null.
        CollaboratorId = collaborator.UserId;
        Name = name;
    }
}
