/*
 * Builds WorkgroupContextDetailsView rows, one per workgroup context, keyed by the context id
 * through WorkgroupContextDetailsViews.By.ViewId. Creation initializes the row with the ids,
 * shortened name and color, and sets the current profile's user as owner. Name and color events
 * update the row. Attaching an issue marks the context as used and advances its last-used time.
 * Deletion and the revert of creation remove the row. Names go through the injected IShortenString
 * with ContextNameMaxLength of 50 on both create and rename.
 */
using TaskManager.Application;
using TaskManager.Common.Text;
using TaskManager.Domain.WorkgroupContexts.Events;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.WorkgroupContexts.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class WorkgroupContextDetailsViewEventsObserver
    : UserDomainEventsObserver<WorkgroupContextDetailsViewEventsObserver>
{
    private const int ContextNameMaxLength = 50;
    private readonly MaterializedViewProjectionWriter<WorkgroupContextDetailsView> _writer;
    private readonly IShortenString _shortener;

    public WorkgroupContextDetailsViewEventsObserver(MaterializedViewProjectionWriter<WorkgroupContextDetailsView> writer, UserProfile profile,
        IShortenString shortener)
        : base(profile)
    {
        _writer = writer;
        _shortener = shortener;
    }

    public void When(WorkgroupContextCreatedV1 contextCreated)
    {
        _writer.Initialize(WorkgroupContextDetailsViews.By.ViewId(contextCreated.Id),
            (view, e) =>
            {
                view.WorkgroupContextId = e.Id.Value;
                view.WorkgroupId = e.WorkgroupId.Value;
                view.Name = _shortener.ShortenString(e.Name, ContextNameMaxLength);
                view.Color = e.Color;
                // The owner comes from the observer's profile, not from the event.
                view.OwnerUserId = UserProfile.UserId;
            }, contextCreated);
    }

    public void When(IssueAttachedToWorkgroupContextV1 issueAttached)
    {
        // SetSingle is used here, and the lambda writes WorkgroupContextId as well as the usage
        // fields.
        _writer.SetSingle(WorkgroupContextDetailsViews.By.ViewId(issueAttached.ContextId),
            (view, e) =>
            {
                view.WorkgroupContextId = e.ContextId.Value;
                view.HasBeenUsed = true;
                // Keeps the later of the stored and event times, so an older event never moves
                // LastUsed backwards. For example, stored 10:05 with an event at 10:00 keeps
                // 10:05.
                view.LastUsed = view.LastUsed > e.OccuredAt ? view.LastUsed : e.OccuredAt;
            }, issueAttached);
    }

    public void Revert(WorkgroupContextCreatedV1 contextCreated)
    {
        // Reverting creation removes the row under the same key that creation used.
        _writer.Remove(WorkgroupContextDetailsViews.By.ViewId(contextCreated.Id), contextCreated);
    }

    public void When(WorkgroupContextNameSetV1 @event)
    {
        _writer.Update(WorkgroupContextDetailsViews.By.ViewId(@event.Id),
            (view, e) =>
            {
                // Renames use the same length limit as creation, so both paths shorten names
                // alike.
                view.Name = _shortener.ShortenString(e.Name, ContextNameMaxLength);
            }, @event);
    }

    public void When(WorkgroupContextColorSetV1 @event)
    {
        _writer.Update(WorkgroupContextDetailsViews.By.ViewId(@event.Id),
            (view, e) =>
            {
                view.Color = e.Color;
            }, @event);
    }

    public void When(WorkgroupContextDeletedV1 @event)
    {
        // Deletion events carry the id as ContextId, while creation, name and color events use Id.
        _writer.Remove(WorkgroupContextDetailsViews.By.ViewId(@event.ContextId), @event);
    }
}
