/*
 * Event-sourced aggregate that reports an issue as overdue once per distinct due date. Changes go
 * through Apply with an event, and the private When handlers copy event data into its fields.
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.IssueOverdueObservers.Events;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.EventSourcing;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.IssueOverdueObservers;

public class IssueOverdueObserver : EventSourcedEntity<IssueOverdueObserver>, IAggregateRoot
{
    public override Id<IssueOverdueObserver> Id { get; protected set; }
    public Id<Issue> IssueId { get; private set; }
    private DateOnly? LastOverdueDueDate { get; set; }

    public IssueOverdueObserver(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    public IssueOverdueObserver(Id<IssueOverdueObserver> id, Id<Issue> issueId) 
    {
        Apply(new IssueOverdueObserverCreatedV2(id, issueId));
    }

    private void When(IssueOverdueObserverCreatedV2 observerCreated)
    {
        Id = observerCreated.Id;
        IssueId = observerCreated.IssueId;
    }

    /// <summary>
    /// Applies IssueOverdueV2 and returns true only when the issue is unresolved, overdue at
    /// localNow, and its due date differs from the last reported one. A repeat call with the same
    /// due date returns false, and a moved due date that goes overdue returns true.
    /// </summary>
    public bool MarkAsOverdue(IIssue issue, DateTime localNow)
    {
        if (issue.State != IssueState.Resolved && issue.IsOverdue(localNow) && DueDateChanged(issue.DueDate))
        {
            Apply(new IssueOverdueV2(Id, IssueId, issue.DueDate.Value));
            return true;
        }   

        return false;
    }

    private void When(IssueOverdueV2 issueOverdue)
    {
        LastOverdueDueDate = DateOnly.ExtractFromDatetime(issueOverdue.DueDate);
    }

    private bool DueDateChanged(DateOnly? dueDate)
    {
        // With no date recorded yet, or no due date given, the date counts as changed.
        if (!LastOverdueDueDate.HasValue || !dueDate.HasValue)
        {
            return true;
        }    
        
        return LastOverdueDueDate.Value != dueDate.Value;
    }
}
