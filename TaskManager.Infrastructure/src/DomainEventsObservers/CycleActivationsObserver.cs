/*
 * Records each occurrence of a repeating issue as a CycleActivationsView row, keyed by issue id
 * and cycle occurrence id, with its activation date. Resolving or archiving the issue then fills
 * in ResolvedAt on the issue's rows. The repository is only read, to avoid re-creating a row that
 * already exists.
 */
using System;
using TaskManager.Application;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Domain.Issues.Events.IssueRepeated;
using TaskManager.Domain.Issues.Events.IssueResolved;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.CycleActivations;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class CycleActivationsObserver : UserDomainEventsObserver<CycleActivationsObserver>
{
	private readonly MaterializedViewProjectionWriter<CycleActivationsView> _writer;
	private readonly IViewRepository<CycleActivationsView> _repository;

	public CycleActivationsObserver(
		UserProfile userProfile,
		MaterializedViewProjectionWriter<CycleActivationsView> writer,
		IViewRepository<CycleActivationsView> repository)
		: base(userProfile)
	{
		_writer = writer;
		_repository = repository;
	}

	public void When(IssueRepeatedV3 issueRepeated)
	{
		var viewId = CycleActivationViewId.BuildViewId(issueRepeated.IssueId.Value, issueRepeated.CycleOccurenceId);
		var specification = new CycleActivationByViewId(viewId);

		// When a row for this occurrence already exists, nothing is written, so its ResolvedAt and
		// NotificationSent values are kept.
		var existingView = _repository.GetByViewId(specification);

		if (existingView == null)
		{
			_writer.Initialize(
				specification,
				(view, e) =>
				{
					view.ViewId = CycleActivationViewId.BuildViewId(e.IssueId.Value, e.CycleOccurenceId).Value;
					view.IssueId = e.IssueId.Value;
					view.ActivatedAt = e.CycleOccurenceDate;
					view.CycleOccurrenceId = e.CycleOccurenceId;
					view.ResolvedAt = null;
					// NotificationSent starts false for a fresh activation.
					view.NotificationSent = false;
				},
				issueRepeated);
		}
	}

	public void When(IssueResolvedV1 issueResolved)
	{
		// Matches by issue id, so every activation row of the issue gets the same resolved time,
		// earlier occurrences included.
		_writer.Update(
			new CycleActivationsByIssueId(issueResolved.IssueId.Value),
			(view, _) =>
			{
				// The time is the clock reading when this handler runs, not a value from the
				// event.
				view.ResolvedAt = DateTime.UtcNow;
			},
			issueResolved);
	}

	public void When(IssueArchivedV5 issueArchived)
	{
		// Archiving an unresolved issue leaves the rows untouched; a resolved one copies the
		// archived ResolvedAt onto every row of the issue.
		if (issueArchived.ResolvedAt.HasValue)
		{
			_writer.Update(
				new CycleActivationsByIssueId(issueArchived.Id.Value),
				(view, e) =>
				{
					view.ResolvedAt = e.ResolvedAt;
				},
				issueArchived);
		}
	}
}
