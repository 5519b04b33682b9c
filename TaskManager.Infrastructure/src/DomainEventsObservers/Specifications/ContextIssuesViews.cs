/*
 * Defines two ways of selecting context-issue views: one row identified by a context and an issue
 * together, and every row belonging to one context. The by-id specification builds a composite
 * ViewId and a predicate that needs both ids to match. The context specification offers the same
 * context predicate as an expression tree for queries and as a delegate for in-memory filtering.
 */
using System.Linq.Expressions;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Issues;
using TaskManager.ReadModel.Issues.Views;
using static System.FormattableString;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

internal static class ContextIssuesViews
{
    public static class By
    {
        public static IViewByIdSpecification<ContextIssuesView> ViewId(Id<Context> contextId, Id<Issue> issueId)
        {
            return new ContextIssuesViewByViewId(contextId, issueId);
        }

        public static IViewSpecification<ContextIssuesView> ContextId(Id<Context> contextId)
        {
            return new ContextIssuesViewsByContextId(contextId);
        }
    }

    private class ContextIssuesViewByViewId : IViewByIdSpecification<ContextIssuesView>
    {
        public ContextIssuesViewByViewId(Id<Context> contextId, Id<Issue> issueId)
        {
            _contextId = contextId;
            _issueId = issueId;
            // The key is the string forms of the two ids joined by a semicolon, context first:
            // context "c1" and issue "i7" give "c1;i7". Any key compared against this one has to
            // use the same order and separator.
            ViewId = new ViewId(string.Join(";", (string)contextId, (string)issueId));
        }

        public Expression<Func<ContextIssuesView, bool>> Expression => view =>
            view.ContextId == _contextId.Value && view.IssueId == _issueId.Value;

        public ViewId ViewId { get; }

        private readonly Id<Context> _contextId;
        private readonly Id<Issue> _issueId;
    }

    private class ContextIssuesViewsByContextId : IViewSpecification<ContextIssuesView>
    {
        public ContextIssuesViewsByContextId(Id<Context> contextId)
        {
            _contextId = contextId;
        }

        public Expression<Func<ContextIssuesView, bool>> Expression => view =>
            view.ContextId == _contextId.Value;

        /// <summary>
        /// Mirrors Expression as a compiled delegate; the two must keep the same condition.
        /// </summary>
        public Func<ContextIssuesView, bool> Filter => item =>
            item.ContextId == _contextId.Value;

        private readonly Id<Context> _contextId;
    }
}
