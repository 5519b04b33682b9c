/*
 * Builds the by-id specification for an issue lifecycle monitor view. The private class inherits
 * its id handling from EntityIdAsViewIdSpecification and supplies only the predicate.
 */
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

internal static class IssuesLifecycleMonitorViews
{
    internal static class By
    {
        public static IViewByIdSpecification<IssuesLifecycleMonitorView> ViewId(Id<Issue> issueId)
        {
            return new IssuesLifecycleMonitorViewByViewId(issueId);
        }
    }

    private class IssuesLifecycleMonitorViewByViewId(Id<Issue> entityId)
        : EntityIdAsViewIdSpecification<Issue, IssuesLifecycleMonitorView>(entityId)
    {
        /// <summary>
        /// _entityId is the issue id passed through the primary constructor to the base class, and
        /// the match is made on the view's IssueId.
        /// </summary>
        public override System.Linq.Expressions.Expression<Func<IssuesLifecycleMonitorView, bool>> Expression => view =>
            view.IssueId == _entityId.Value;
    }
}
