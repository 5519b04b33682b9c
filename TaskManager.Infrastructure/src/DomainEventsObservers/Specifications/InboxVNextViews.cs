/*
 * Provides specifications over inbox item views: one selects a single view by its raw string key,
 * the other selects every view tied to an issue. Both are built through the By factory. The issue
 * specification supplies a predicate for queries and a delegate for in-memory filtering.
 */
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.ReadModel.Inbox;
using static System.FormattableString;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

internal static class InboxVNextViews
{
    public static class By
    {
        public static IViewByIdSpecification<InboxItemVNextView> ViewId(string viewId)
        {
            return new InboxItemByViewId(viewId);
        }

        public static IViewSpecification<InboxItemVNextView> IssueId(Id<Issue> issueId)
        {
            return new InboxItemByIssueId((string)issueId);
        }
    }

    private class InboxItemByViewId : IViewByIdSpecification<InboxItemVNextView>
    {
        public InboxItemByViewId(string viewId)
        {
            ViewId = new ViewId(viewId);
        }

        public System.Linq.Expressions.Expression<Func<InboxItemVNextView, bool>> Expression => view =>
            view.ViewId == ViewId.Value;

        public ViewId ViewId { get; }
    }

    private class InboxItemByIssueId : IViewSpecification<InboxItemVNextView>
    {
        public InboxItemByIssueId(string issueId)
        {
            // The issue id arrives in its string form and is converted back here, so the
            // predicates compare against the value this round trip produces.
            _issueId = (Id<Issue>)issueId;
        }

        public System.Linq.Expressions.Expression<Func<InboxItemVNextView, bool>> Expression => view =>
            view.IssueId == _issueId.Value;

        public Func<InboxItemVNextView, bool> Filter => view =>
            view.IssueId == _issueId.Value;

        private readonly Id<Issue> _issueId;
    }
}
