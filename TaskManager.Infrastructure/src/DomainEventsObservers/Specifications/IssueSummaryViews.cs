/*
 * Builds query specifications that select IssueSummaryView rows through the nested By factory.
 * ViewId returns a by-id specification that carries a ViewId key and a predicate on SummaryId.
 * IssueId returns a specification that can match several summaries of one issue, as a query
 * Expression and as a Filter delegate.
 */
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Domain.Issues;
using TaskManager.ReadModel.IssueSummaries.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

static class IssueSummaryViews
{
    public static class By
    {
        public static IViewByIdSpecification<IssueSummaryView> ViewId(
            Id<IssueSummary> summaryId) => new IssueSummaryByViewId(summaryId);

        public static IViewSpecification<IssueSummaryView> IssueId(
            Id<Issue> issueId) => new IssueSummaryByIssueId(issueId);
    }

    class IssueSummaryByViewId : IViewByIdSpecification<IssueSummaryView>
    {
        readonly Id<IssueSummary> _summaryId;

        public IssueSummaryByViewId(Id<IssueSummary> summaryId)
        {
            _summaryId = summaryId;
            // The ViewId key and the Expression predicate both derive from the same summary id
            // passed in.
            ViewId = TaskManager.Common.ReadModel.ViewId.FromEntityId<IssueSummary>(summaryId);
        }

        public System.Linq.Expressions.Expression<System.Func<IssueSummaryView, bool>> Expression =>
            view => view.SummaryId == _summaryId.Value;

        public TaskManager.Common.ReadModel.ViewId ViewId { get; }
    }

    class IssueSummaryByIssueId : IViewSpecification<IssueSummaryView>
    {
        readonly Id<Issue> _issueId;

        public IssueSummaryByIssueId(Id<Issue> issueId)
        {
            _issueId = issueId;
        }

        public System.Linq.Expressions.Expression<System.Func<IssueSummaryView, bool>> Expression =>
            view => view.IssueId == _issueId.Value;

        /// <summary>
        /// Filter repeats Expression as a plain delegate. Keep the two identical, or in-memory and
        /// query matching will disagree.
        /// </summary>
        public System.Func<IssueSummaryView, bool> Filter => view => view.IssueId == _issueId.Value;
    }
}
