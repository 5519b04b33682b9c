/*
 * Event recording that an issue change, keyed by a string ChangeId, was processed for one
 * assignation. The aggregate's handler for it changes no state. One constructor also hands a
 * source event to the inherited CloneCommonProperties.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueListsAssignations.Events;

public class IssueChangeProcessedV2 : DomainEvent 
{
    public Id<IssueListsAssignation> Id { get; protected set; }

    /// <summary>
    /// The null-forgiving default only silences nullable warnings, because the protected
    /// constructor leaves ChangeId unassigned.
    /// </summary>
    public string ChangeId { get; protected set; } = null!;

    protected IssueChangeProcessedV2()
    {
        
    }
    
    public IssueChangeProcessedV2(Id<IssueListsAssignation> id, string changeId)
    {
        Id = id;
        ChangeId = changeId;
    }
    
    public IssueChangeProcessedV2(Id<IssueListsAssignation> id, string changeId, DomainEvent @event) 
        : this (id, changeId)
    {
        CloneCommonProperties(@event);
    }
}
