/*
 * Event that records a context's numeric preset being set, holding the context id, the acting
 * user's id and PresetNum.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Contexts.Events.ContextPresetNumSet;

public class ContextPresetNumSetV1 : DomainEvent
{
    public Id<Context> Id { get; protected set; }
    public Id<User> CollaboratorId { get; protected set; }
    public int PresetNum { get; protected set; }
    

    protected ContextPresetNumSetV1()
    {
        
    }
    
    public ContextPresetNumSetV1(Id<Context> id, Collaborator collaborator, int presetNum)
    {
        Id = id;
        // Stores only the collaborator's UserId and keeps any integer as the preset, negatives
        // included.
        CollaboratorId = collaborator.UserId;
        PresetNum = presetNum;
    }
}
