/*
 * Event that Context.AttachIssue applies. It holds the acting user, context and issue ids plus the
 * context's name and color at that moment. Context adds IssueId to its attached set when it
 * handles this event, so each attach takes a copy of the name and color as they were then.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Contexts.Events.IssueAttachedToContext;

public class IssueAttachedToContextV2 : DomainEvent
{
    public Id<User> UserId { get; protected set; }
    public Id<Context> ContextId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public string Name { get; protected set; }
    public string Color { get; protected set; }


    protected IssueAttachedToContextV2()
    {
        
    }
    
    /// <summary>
    /// V1 -> V2: Colors over PresetNumbers
    /// </summary>
    public IssueAttachedToContextV2(
        Id<User> collaboratorUserId,
        Id<Context> contextId, 
        Id<Issue> issueId,
        string color,
        string name)
    {
        UserId = collaboratorUserId;
        ContextId = contextId;
        IssueId = issueId;
        Name = name;
        Color = color;
    }
    
    /// <summary>
    /// Sets the payload through the main constructor first, then calls CloneCommonProperties with
    /// sourceEvent.
    /// </summary>
    public IssueAttachedToContextV2(
        Id<User> collaboratorUserId, 
        Id<Context> contextId, 
        Id<Issue> issueId, 
        string color, 
        string name,
        IDomainEvent sourceEvent) : this(collaboratorUserId, contextId, issueId, color, name)
    {
        CloneCommonProperties(sourceEvent);
    }
}
