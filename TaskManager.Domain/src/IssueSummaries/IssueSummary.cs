/*
 * Event-sourced aggregate for an issue summary. Its public methods check arguments or state and
 * hand events to Apply, and the private When handlers, one per event type, are the only code here
 * that assigns Id, Content and IssueId. A summary starts NotAvailable, its status moves as status
 * events are applied, and it links to at most one issue through IssueId. Delete is refused while
 * an issue is linked, so DetachIssue must run first.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueSummaries.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.IssueSummaries;

public class IssueSummary : EventSourcedEntity<IssueSummary>, IAggregateRoot
{
    public override Id<IssueSummary> Id { get; protected set; }
    
    public IssueSummaryContent? Content { get; protected set; }
    
    public IssueSummaryStatus Status { get; set; }
    
    public Id<Issue>? IssueId { get; protected set; }
    
    /// <summary>
    /// Rebuilds a summary from stored events and a stream version; this body adds no checks of its
    /// own.
    /// </summary>
    public IssueSummary(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }
    
    public IssueSummary(Id<IssueSummary> id)
    {
        // An unspecified id fails with ArgumentRequired before any event is applied.
        Assert.True<ArgumentRequired>(TaskManager.Common.Id.IsSpecified(id), [nameof(id)]);
        
        Apply(new IssueSummaryCreatedV1(id));
    }
    
    private void When(IssueSummaryCreatedV1 @event)
    {
        Id = @event.SummaryId;
        Status = IssueSummaryStatus.NotAvailable;
    }
    
    public void Delete(Id<User> editorId)
    {
        // For example, after AttachIssue this check fails with InvalidOperation. Once DetachIssue
        // has set IssueId to null, Delete proceeds.
        Assert.False<InvalidOperation>(TaskManager.Common.Id.IsSpecified(IssueId), 
            "Cannot delete summary attached to issue");
        
        Apply(new IssueSummaryDeletedV1(Id, editorId));
    }
    
    private void When(IssueSummaryDeletedV1 @event)
    {
    }
    
    private void When(IssueSummaryStatusChangedV1 @event)
    {
        Status = @event.Status;
    }
    
    private void When(IssueSummaryContentChangedV1 @event)
    {
        Content = @event.Content;
    }
    
    public void SetProcessing()
    {
        Apply(new IssueSummaryStatusChangedV1(Id, IssueSummaryStatus.Processing));
    }
    
    public void SetError()
    {
        Apply(new IssueSummaryStatusChangedV1(Id, IssueSummaryStatus.ProcessingError));
    }

    public void SetNotAvailable()
    {
        Apply(new IssueSummaryStatusChangedV1(Id, IssueSummaryStatus.NotAvailable));
    }
    
    /// <summary>
    /// Content is applied before the Available status. By the time the status reads Available, the
    /// new content is already set.
    /// </summary>
    public void SetContentAvailable(IssueSummaryContent content)
    {
        Apply(new IssueSummaryContentChangedV1(Id, content));
        Apply(new IssueSummaryStatusChangedV1(Id, IssueSummaryStatus.Available));
    }
    
    public void AttachIssue(ICreateIssue creator, Id<Issue> issueId)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(creator, [nameof(creator)]);
        
        Apply(new IssueSummaryIssueAttachedV1(Id, creator.UserId, issueId));
    }
    
    private void When(IssueSummaryIssueAttachedV1 @event)
    {
        IssueId = @event.IssueId;
    }
    
    public void DetachIssue(ICanEditIssue editor)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(editor, [nameof(editor)]);

        // With no issue attached, the method returns without raising an event, so a second call
        // does nothing.
        if (!IssueId.HasValue)
        {
            return;
        }
        
        Apply(new IssueSummaryIssueDetachedV1(Id, editor.UserId, IssueId.Value));
    }
    
    private void When(IssueSummaryIssueDetachedV1 @event)
    {
        IssueId = null;
    }

    /// <summary>
    /// Changes content without touching Status, unlike SetContentAvailable.
    /// </summary>
    public void EditText(IssueSummaryContent content)
    {
        Apply(new IssueSummaryContentChangedV1(Id, content));
    }
}

public class IssueSummaryContent
{
    public string? Text { get; set; }
}
