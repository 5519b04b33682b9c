/*
 * Event types recording that an overdue observer was created for an issue. V1 carries the issue
 * and its creator but no observer id. V2 carries the observer's own id and the issue id, and only
 * V2 is marked IInitializeStream.
 */
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using TaskManager.Common;

namespace TaskManager.Domain.IssueOverdueObservers.Events;

public class IssueOverdueObserverCreatedV1 : DomainEvent
{
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> IssueCreatorId { get; protected set; }

    protected IssueOverdueObserverCreatedV1()
    {
        
    }

    [Obsolete("UseIssueOverdueObserverCreatedV2 instead")]
    public IssueOverdueObserverCreatedV1(Id<Issue> issueId, Id<User> issueCreatorId)
    {
        IssueId = issueId;
        IssueCreatorId = issueCreatorId;
    }
}

public class IssueOverdueObserverCreatedV2 : DomainEvent, IInitializeStream
{
    public Id<IssueOverdueObserver> Id { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }

    protected IssueOverdueObserverCreatedV2()
    {
        
    }

    public IssueOverdueObserverCreatedV2(Id<IssueOverdueObserver> id, Id<Issue> issueId)
    {
        Id = id;
        IssueId = issueId;
    }

    /// <summary>
    /// Builds the same event as the two-argument constructor, then passes the source event to
    /// CloneCommonProperties.
    /// </summary>
    public IssueOverdueObserverCreatedV2(Id<IssueOverdueObserver> id, Id<Issue> issueId, IDomainEvent @event) : this(id, issueId)
    {
        CloneCommonProperties(@event);
    }
}
