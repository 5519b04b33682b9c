/*
 * Keeps the IssueSummaryView read model in step with summary events and with issue events that
 * affect summaries. Each handler passes the shared writer three things: a specification that picks
 * the row, either by summary id or by the attached issue id; a lambda that changes the row; and
 * the stored event. Initialize sets up a summary's row, Update changes fields on an existing one
 * and Remove deletes it. Revert handlers undo an event's effect, either by removing the row or by
 * clearing the issue link. Domain statuses are translated into read-model statuses by Map before
 * they are stored.
 */
using System;
using TaskManager.Application;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Domain.Issues.Events.IssueCreated;
using TaskManager.Domain.IssueSummaries.Events;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.IssueSummaries;
using TaskManager.ReadModel.IssueSummaries.Views;
using IssueDeletedEvent = TaskManager.Domain.Issues.Events.IssueDeleted.IssueDeletedV1;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueSummaryViewEventsObserver : UserDomainEventsObserver<IssueSummaryViewEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<IssueSummaryView> _writer;

    public IssueSummaryViewEventsObserver(MaterializedViewProjectionWriter<IssueSummaryView> writer, UserProfile profile) : base(profile)
    {
        _writer = writer;
    }

    public void When(IssueSummaryCreatedV1 @event)
    {
        _writer.Initialize(
            spec: IssueSummaryViews.By.ViewId(@event.SummaryId),
            applyEvent: (view, e) =>
            {
                // A new summary always starts as Processing with no text and no issue, whatever the view
                // held before.
                view.SummaryId = e.SummaryId.Value;
                view.Status = IssueSummaryStatus.Processing;
                view.Text = null;
            },
            storedEvent: @event);
    }

    public void Revert(IssueSummaryCreatedV1 @event)
    {
        _writer.Remove(spec: IssueSummaryViews.By.ViewId(@event.SummaryId), storedEvent: @event);
    }

    /// <summary>
    /// Undoing an issue's creation removes the summary row whose IssueId matches the issue, so no
    /// summary is left pointing at an issue that no longer exists.
    /// </summary>
    public void Revert(IssueCreatedV3 @event)
    {
        _writer.Remove(
            spec: IssueSummaryViews.By.IssueId(@event.Id),
            storedEvent: @event);
    }
    
    /// <summary>
    /// Undoing an archive also removes the summary row found by issue id, not by summary id.
    /// </summary>
    public void Revert(IssueArchivedV5 @event)
    {
        _writer.Remove(
            spec: IssueSummaryViews.By.IssueId(@event.Id),
            storedEvent: @event);
    }

    public void When(IssueSummaryStatusChangedV1 @event)
    {
        // The status arrives as the domain enum and goes through Map, so a value Map does not know
        // makes this update throw.
        _writer.Update(spec: IssueSummaryViews.By.ViewId(@event.SummaryId),
            applyEvent: (view, e) => { view.Status = Map(e.Status); },
            storedEvent: @event);
    }

    public void When(IssueSummaryContentChangedV1 @event)
    {
        // Content may be null; the null-conditional then stores null text instead of throwing.
        _writer.Update(spec: IssueSummaryViews.By.ViewId(@event.SummaryId),
            applyEvent: (view, e) => { view.Text = e.Content?.Text; },
            storedEvent: @event);
    }

    public void When(IssueSummaryIssueAttachedV1 @event)
    {
        _writer.Update(spec: IssueSummaryViews.By.ViewId(@event.SummaryId),
            applyEvent: (view, e) => { view.IssueId = e.IssueId; },
            storedEvent: @event);
    }

    /// <summary>
    /// Reverting an attach clears IssueId rather than removing the row, which leaves the summary in
    /// the same state a detach (below) produces.
    /// </summary>
    public void Revert(IssueSummaryIssueAttachedV1 @event)
    {
        _writer.Update(spec: IssueSummaryViews.By.ViewId(@event.SummaryId),
            applyEvent: (view, e) => { view.IssueId = null; },
            storedEvent: @event);
    }

    public void When(IssueSummaryIssueDetachedV1 @event)
    {
        _writer.Update(spec: IssueSummaryViews.By.ViewId(@event.SummaryId),
            applyEvent: (view, e) => { view.IssueId = null; },
            storedEvent: @event);
    }

    public void When(IssueSummaryDeletedV1 @event)
    {
        _writer.Remove(spec: IssueSummaryViews.By.ViewId(@event.SummaryId), storedEvent: @event);
    }

    /// <summary>
    /// The row is found by issue id, because this handler takes the issue id from the event rather
    /// than a summary id.
    /// </summary>
    public void When(IssueDeletedEvent @event)
    {
        _writer.Remove(spec: IssueSummaryViews.By.IssueId(@event.IssueId), storedEvent: @event);
    }

    /// <summary>
    /// Maps each of the four domain statuses to the read-model value with the same name. Any other
    /// value, such as an integer cast to the enum, throws ArgumentOutOfRangeException.
    /// </summary>
    private IssueSummaryStatus Map(Domain.IssueSummaries.IssueSummaryStatus status)
    {
        switch (status)
        {
            case Domain.IssueSummaries.IssueSummaryStatus.Processing: return IssueSummaryStatus.Processing;
            case Domain.IssueSummaries.IssueSummaryStatus.NotAvailable: return IssueSummaryStatus.NotAvailable;
            case Domain.IssueSummaries.IssueSummaryStatus.Available: return IssueSummaryStatus.Available;
            case Domain.IssueSummaries.IssueSummaryStatus.ProcessingError: return IssueSummaryStatus.ProcessingError;
            default:
                throw new ArgumentOutOfRangeException(nameof(status), status, null);
        }
    }
}
