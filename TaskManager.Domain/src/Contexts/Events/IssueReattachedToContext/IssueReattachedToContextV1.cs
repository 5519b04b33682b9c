using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Contexts.Events.IssueReattachedToContext;

/// <summary>
/// No longer in use, so we use a "catch-all" event to process this in
/// the Context.
/// </summary>
[Obsolete("Retired, use IssueAttachedToContext instead")]
public class IssueReattachedToContextV1 : DomainEvent
{
    /// <summary>
    /// Only a protected constructor exists, so this event can no longer be created, only read from
    /// old streams.
    /// </summary>
    public Id<User> UserId { get; protected set; }
    public Id<Context> ContextId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }

    public string Name { get; protected set; }
    public string Color { get; protected set; }

    protected IssueReattachedToContextV1()
    {
        
    }
}
