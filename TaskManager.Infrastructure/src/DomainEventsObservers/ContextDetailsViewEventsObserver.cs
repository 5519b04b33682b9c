/*
 * Keeps one ContextDetailsView per context, keyed by context id. Creation writes the name, color
 * and owner. Name and color events update the row. Deletion, or reverting creation, removes it.
 * Attaching an issue marks the context as used and moves its last-used time forward.
 */
using TaskManager.Application;
using TaskManager.Common.ReadModel;
using TaskManager.Common.Text;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Contexts.Events;
using TaskManager.Domain.Contexts.Events.ContextColorSet;
using TaskManager.Domain.Contexts.Events.ContextCreated;
using TaskManager.Domain.Contexts.Events.ContextNameSet;
using TaskManager.Domain.Contexts.Events.IssueAttachedToContext;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Contexts.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class ContextDetailsViewEventsObserver : UserDomainEventsObserver<ContextDetailsViewEventsObserver>
{
	/// <summary>
	/// Names are cut to this length by IShortenString both on creation and on rename, so the two
	/// paths store names the same way.
	/// </summary>
	private const int ContextNameMaxLength = 50;
	private readonly MaterializedViewProjectionWriter<ContextDetailsView> _writer;
	private readonly IShortenString _shortener;

	public ContextDetailsViewEventsObserver(
		MaterializedViewProjectionWriter<ContextDetailsView> writer,
		UserProfile profile,
		IShortenString shortener) : base(profile)
	{
		_writer = writer;
		_shortener = shortener;
	}

	public void When(ContextCreatedV2 contextCreated)
	{
		_writer.Initialize(
			ContextDetailsViews.By.ViewId(contextCreated.Id),
			(view, e) =>
			{
				view.ContextId = e.Id.Value;
				view.Name = _shortener.ShortenString(e.Name, ContextNameMaxLength);
				// The creation event carries a raw color and no preset, so the preset starts as
				// None.
				view.PresetNum = (int)ContextColorPreset.None;
				view.Color = e.Color;
				view.OwnerUserId = e.OwnerId.Value;
			},
			contextCreated);
	}

	public void When(IssueAttachedToContextV2 issueAttachedToContext)
	{
		_writer.SetSingle(
			ContextDetailsViews.By.ViewId(issueAttachedToContext.ContextId),
			(view, e) =>
			{
				view.ContextId = e.ContextId.Value;
				view.HasBeenUsed = true;
				// LastUsed only moves forward. When it is empty, it takes the event time. With
				// 10:00 stored, an event at 09:00 keeps 10:00 and one at 11:00 stores 11:00. The
				// HasValue test comes first because a lifted comparison against null is false.
				view.LastUsed = !view.LastUsed.HasValue || e.OccuredAt > view.LastUsed ? e.OccuredAt : view.LastUsed;
			},
			issueAttachedToContext);
	}

	public void Revert(ContextCreatedV2 collaboratorCreated)
	{
		_writer.Remove(ContextDetailsViews.By.ViewId(collaboratorCreated.Id), collaboratorCreated);
	}

	public void When(ContextNameSetV1 @event)
	{
		_writer.Update(ContextDetailsViews.By.ViewId(@event.Id),
			(view, e) =>
			{
				view.Name = _shortener.ShortenString(e.Name, ContextNameMaxLength);
			},
			@event);
	}

	public void When(ContextColorSetV1 @event)
	{
		_writer.Update(ContextDetailsViews.By.ViewId(@event.Id),
			(view, e) =>
			{
				view.Color = e.Color;
			},
			@event);
	}

	public void When(ContextDeletedV1 @event)
	{
		_writer.Remove(ContextDetailsViews.By.ViewId(@event.ContextId), @event);
	}
}
