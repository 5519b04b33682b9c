/*
 * Event that Context.DetachIssue applies, holding the acting user, context and issue ids. When
 * Context handles it, the issue id is removed from its attached set.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Contexts.Events.IssueDetachedFromContext;

public class IssueDetachedFromContextV1 : DomainEvent
{
    public Id<User> UserId { get; protected set; }
    public Id<Context> ContextId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    

    protected IssueDetachedFromContextV1()
    {
        
    }
    
    
    /// <summary>
    /// No changes other than showing unique
    /// events per different types of relationships
    /// </summary>
    public IssueDetachedFromContextV1(
        Collaborator collaborator,
        Id<Context> contextId, 
        Id<Issue> issueId)
    {
        // Only the collaborator's UserId is read and stored, so collaborator must not be null. The
        // ids are kept as given.
        UserId = collaborator.UserId;
        ContextId = contextId;
        IssueId = issueId;
    }
}
