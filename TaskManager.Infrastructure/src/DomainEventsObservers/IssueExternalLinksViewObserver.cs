/*
 * Projects external-link events into `IssueExternalLinksView` rows through a
 * `MaterializedViewProjectionWriter`, with one row per link id. Adding a link initializes a row
 * from the event. Setting an external id updates only that column of the existing row. Archiving
 * an issue initializes one row for each link carried in the archive event. Each `Revert` removes
 * the rows that its matching `When` created, and both sides build the same `ExternalLinkByLinkId`
 * key so they address the same row.
 */
using System;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues.Events;
using TaskManager.Domain.Issues.Events.ExternalLinkAdded;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueExternalLinksViewObserver : UserDomainEventsObserver<IssueExternalLinksViewObserver>
{
	private readonly MaterializedViewProjectionWriter<IssueExternalLinksView> _writer;

	public IssueExternalLinksViewObserver(UserProfile userProfile, MaterializedViewProjectionWriter<IssueExternalLinksView> writer) : base(userProfile)
	{
		_writer = writer;
	}

	public void When(ExternalLinkAddedV2 externalLinkAdded)
	{
		_writer.Initialize<ExternalLinkAddedV2>(new ExternalLinkByLinkId(externalLinkAdded.ExternalLinkId),
			(view, e) =>
			{
				view.Id = e.ExternalLinkId;
				view.IssueId = e.IssueId.Value;
				view.Type = e.Type.ToString();
				view.Url = e.Url;
				view.ExternalId = e.ExternalId;
				view.CreatedByUserId = e.CreatedByUserId.Value;
				view.CreatedAt = e.OccuredAt;
			},
			externalLinkAdded);
	}

	public void When(ExternalLinkExternalIdSetV1 externalLinkExternalIdSet)
	{
		// `Update` is used instead of `Initialize`, so only `ExternalId` changes and every other
		// column keeps the value written when the link was added.
		_writer.Update<ExternalLinkExternalIdSetV1>(new ExternalLinkByLinkId(externalLinkExternalIdSet.ExternalLinkId),
			(view, e) =>
			{
				view.ExternalId = e.ExternalId;
			},
			externalLinkExternalIdSet);
	}

	public void Revert(ExternalLinkAddedV2 externalLinkAdded)
	{
		_writer.Remove(new ExternalLinkByLinkId(externalLinkAdded.ExternalLinkId), externalLinkAdded);
	}

	public void When(IssueArchivedV5 issueArchived)
	{
		// An archive event with null `ExternalLinks` writes nothing; `Revert` has the same guard,
		// so the two stay symmetric.
		if (issueArchived.ExternalLinks == null)
			return;

		foreach (var externalLink in issueArchived.ExternalLinks)
		{
			// `IssueId` comes from the archive event's own `Id`, while the other columns are
			// copied from each link entry rather than from the event.
			_writer.Initialize<IssueArchivedV5, ArchivedIssueExternalLinkV1>(new ExternalLinkByLinkId(externalLink.Id),
				(view, e, externalLink) =>
				{
					view.Id = externalLink.Id;
					view.IssueId = e.Id.Value;
					view.Type = externalLink.Type.ToString();
					view.Url = externalLink.Url;
					view.ExternalId = externalLink.ExternalId;
					view.CreatedByUserId = externalLink.CreatedByUserId.Value;
					view.CreatedAt = externalLink.CreatedAt;
				},
				issueArchived, externalLink);
		}
	}

	public void Revert(IssueArchivedV5 issueArchived)
	{
		if (issueArchived.ExternalLinks == null)
			return;

		foreach (var externalLink in issueArchived.ExternalLinks)
		{
			// The archive event itself is passed as the source event for every link row removed.
			_writer.Remove(new ExternalLinkByLinkId(externalLink.Id), issueArchived);
		}
	}

	/// <summary>
	/// Gives the writer two ways to find one row: a `ViewId` built from the link id as a decimal
	/// string, and a predicate on `Id`. For link id 42 these are `ViewId` "42" and x.Id == 42.
	/// </summary>
	private class ExternalLinkByLinkId : IViewByIdSpecification<IssueExternalLinksView>
	{
		private readonly long _linkId;

		public ExternalLinkByLinkId(long linkId)
		{
			_linkId = linkId;
			ViewId = new ViewId(_linkId.ToString());
		}

		public Expression<Func<IssueExternalLinksView, bool>> Expression => x => x.Id == _linkId;
		public ViewId ViewId { get; }
	}
}
