/*
 * Builds the by-id specification for an issue's list assignations view, keyed by the issue id: the
 * predicate matches on the view's IssueId, and ViewId is derived from the same id.
 */
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.ReadModel.Issues.Views;
using static System.FormattableString;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

internal static class IssueListsAssignationsViews
{
    public static class By
    {
        public static IViewByIdSpecification<IssueListsAssignationsView> ViewId(Id<Issue> issueId)
        {
            return new ViewIdSpecification(issueId);
        }
    }

    private class ViewIdSpecification : IViewByIdSpecification<IssueListsAssignationsView>
    {
        public ViewIdSpecification(Id<Issue> issueId)
        {
            _issueId = issueId;
            // Computed once here; the get-only property keeps it fixed for the specification's
            // lifetime.
            ViewId = Common.ReadModel.ViewId.FromEntityId(issueId);
        }

        public System.Linq.Expressions.Expression<Func<IssueListsAssignationsView, bool>> Expression => view =>
            view.IssueId == _issueId.Value;

        public ViewId ViewId { get; }

        private readonly Id<Issue> _issueId;
    }
}
