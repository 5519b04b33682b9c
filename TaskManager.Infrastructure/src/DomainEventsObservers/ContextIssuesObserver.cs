/*
 * Keeps one ContextIssuesView row per context and issue pair, keyed by both ids. Attaching an
 * issue to a context creates the row, and detaching it removes the row found by the same pair.
 */
using TaskManager.Application;
using TaskManager.Domain.Contexts.Events.IssueAttachedToContext;
using TaskManager.Domain.Contexts.Events.IssueDetachedFromContext;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class ContextIssuesObserver : UserDomainEventsObserver<ContextIssuesObserver>
{
	private readonly MaterializedViewProjectionWriter<ContextIssuesView> _contextIssuesWriter;

	public ContextIssuesObserver(UserProfile userProfile,
		MaterializedViewProjectionWriter<ContextIssuesView> contextIssuesWriter)
		: base(userProfile)
	{
		_contextIssuesWriter = contextIssuesWriter;
	}

	public void When(IssueAttachedToContextV2 issueAttachedToContext)
	{
		// The key holds both ids, so one issue attached to two contexts gets two separate rows.
		_contextIssuesWriter.Initialize(
			ContextIssuesViews.By.ViewId(issueAttachedToContext.ContextId, issueAttachedToContext.IssueId),
			(view, e) =>
			{
				view.ContextId = e.ContextId.Value;
				view.IssueId = e.IssueId.Value;
			},
			issueAttachedToContext);
	}

	public void When(IssueDetachedFromContextV1 issueDetachedFromContext)
	{
		_contextIssuesWriter.Remove(
			ContextIssuesViews.By.ViewId(issueDetachedFromContext.ContextId, issueDetachedFromContext.IssueId),
			issueDetachedFromContext);
	}
}
