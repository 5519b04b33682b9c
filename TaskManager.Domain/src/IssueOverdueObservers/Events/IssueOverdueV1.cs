/*
 * Event types recording that an issue went overdue. V1 names the issue creator, while V2 names the
 * overdue observer instead. Both keep the due date as a DateTime, which V2 derives from the
 * project's own DateOnly type.
 */
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using TaskManager.Common;
using TaskManager.Common.Types;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.IssueOverdueObservers.Events;

public class IssueOverdueV1 : DomainEvent
{
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> IssueCreatorId { get; protected set; }
    public DateTime DueDate { get; protected set; }

    protected IssueOverdueV1()
    {
        
    }

    [Obsolete("Use IssueOverdueV2 instead")]
    public IssueOverdueV1(Id<Issue> issueId, Id<User> issueCreatorId, DateTime dueDate)
    {
        IssueId = issueId;
        IssueCreatorId = issueCreatorId;
        DueDate = dueDate;
    }
}

public class IssueOverdueV2 : DomainEvent
{
    public Id<IssueOverdueObserver> Id { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public DateTime DueDate { get; protected set; }

    protected IssueOverdueV2()
    {
        
    }

    public IssueOverdueV2(Id<IssueOverdueObserver> id, Id<Issue> issueId, DateOnly dueDate)
    {
        Id = id;
        IssueId = issueId;
        // Converted to DateTime here; IssueOverdueObserver turns it back into a DateOnly with
        // ExtractFromDatetime when it applies the event.
        DueDate = dueDate.ToDateTime();
    }

    /// <summary>
    /// Same as the three-argument constructor, then hands the source event to
    /// CloneCommonProperties.
    /// </summary>
    public IssueOverdueV2(Id<IssueOverdueObserver> id, Id<Issue> issueId, DateOnly dueDate, IDomainEvent @event) : this(
        id, issueId, dueDate)
    {
        CloneCommonProperties(@event);
    }
}
