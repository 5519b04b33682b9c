/*
 * Event that records an issue being attached to a context with a numeric PresetNum. It also holds
 * the user, context and issue ids and the context name.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Contexts.Events.IssueAttachedToContext;

public class IssueAttachedToContextV1 : DomainEvent
{
    public Id<User> UserId { get; protected set; }
    public Id<Context> ContextId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public string Name { get; protected set; }
    
    
    public int PresetNum { get; protected set; }


    protected IssueAttachedToContextV1()
    {
        
    }
    
    /// <summary>
    /// Attaches a issue to a context
    /// </summary>
    [Obsolete("Use IssueAttachedToContextV2 instead")]
    public IssueAttachedToContextV1(
        Collaborator collaborator,
        Id<Context> contextId,
        Id<Issue> issueId,
        int presetNum,
        string name)
    {
        // Only the collaborator's UserId is stored, so collaborator must not be null.
        UserId = collaborator.UserId;
        ContextId = contextId;
        IssueId = issueId;
        Name = name;
        PresetNum = presetNum;
    }
}
