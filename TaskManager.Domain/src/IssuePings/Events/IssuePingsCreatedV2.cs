/*
 * Stream-initializing event that carries the new IssuePings id and its issue id; the IssuePings
 * constructor applies it, and its When copies both values into the aggregate.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssuePings.Events;

public class IssuePingsCreatedV2 : DomainEvent, IInitializeStream
{
    public Id<Issue> IssueId { get; protected set; }
    public Id<IssuePings> Id { get; protected set; }

    protected IssuePingsCreatedV2()
    {
    }

    public IssuePingsCreatedV2(Id<IssuePings> id,
        Id<Issue> issueId)
    {
        Id = id;
        IssueId = issueId;
    }
    
    /// <summary>
    /// Chains to the two-id constructor first, so both ids are set before the common properties of
    /// the triggering event are copied onto this one.
    /// </summary>
    public IssuePingsCreatedV2(Id<IssuePings> id,
        Id<Issue> issueId,
        IDomainEvent @event) : this(id, issueId)
    {
        CloneCommonProperties(@event);
    }
}
