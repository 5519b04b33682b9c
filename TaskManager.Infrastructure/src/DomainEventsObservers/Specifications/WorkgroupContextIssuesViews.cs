/*
 * Builds specifications that select WorkgroupContextIssuesView rows through By: by context and
 * issue together, by context only, or by issue only. The combined form carries a ViewId key and a
 * predicate on both ids. The other two supply a query Expression and a matching Filter delegate
 * for in-memory checks.
 */
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.ReadModel.WorkgroupContexts.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

static class WorkgroupContextIssuesViews
{
    public static class By
    {
        public static IViewByIdSpecification<WorkgroupContextIssuesView> ViewId(
            Id<WorkgroupContext> contextId,
            Id<Issue> issueId) => new WorkgroupContextIssuesViewByViewId(contextId, issueId);
        
        /// <summary>
        /// ContextId and IssueId return list specifications that can match several views, unlike
        /// ViewId, which targets one keyed view.
        /// </summary>
        public static IViewSpecification<WorkgroupContextIssuesView> ContextId(
            Id<WorkgroupContext> contextId) =>
            new WorkgroupContextIssuesViewsByContextId(contextId);
        
        public static IViewSpecification<WorkgroupContextIssuesView> IssueId(
            Id<Issue> issueId) => new WorkgroupContextIssuesViewsByIssueId(issueId);
    }

    /// <summary>
    /// Holds both ids so that the predicate requires the context and the issue to match together.
    /// </summary>
    class WorkgroupContextIssuesViewByViewId : IViewByIdSpecification<WorkgroupContextIssuesView>
    {
        readonly Id<WorkgroupContext> _contextId;
        readonly Id<Issue> _issueId;

        public WorkgroupContextIssuesViewByViewId(Id<WorkgroupContext> contextId, Id<Issue> issueId)
        {
            _contextId = contextId;
            _issueId = issueId;
            // string.Join formats each id with ToString and puts the context first, separated by a
            // semicolon. If those give c1 and i4, the key is c1;i4. This differs from the colon
            // used in ProjectDetailsViews.
            ViewId = new ViewId(string.Join(";", [contextId, issueId]));
        }

        public System.Linq.Expressions.Expression<System.Func<WorkgroupContextIssuesView, bool>> Expression =>
            view => view.WorkgroupContextId == _contextId.Value && view.IssueId == _issueId.Value;

        public TaskManager.Common.ReadModel.ViewId ViewId { get; }
    }

    class WorkgroupContextIssuesViewsByContextId : IViewSpecification<WorkgroupContextIssuesView>
    {
        readonly Id<WorkgroupContext> _contextId;

        public WorkgroupContextIssuesViewsByContextId(Id<WorkgroupContext> contextId)
        {
            _contextId = contextId;
        }

        public System.Linq.Expressions.Expression<System.Func<WorkgroupContextIssuesView, bool>> Expression =>
            view => view.WorkgroupContextId == _contextId.Value;

        /// <summary>
        /// Filter duplicates Expression. Keep the two in step, or database queries and in-memory
        /// filtering will return different views.
        /// </summary>
        public System.Func<WorkgroupContextIssuesView, bool> Filter => view => view.WorkgroupContextId == _contextId.Value;
    }
    
    class WorkgroupContextIssuesViewsByIssueId : IViewSpecification<WorkgroupContextIssuesView>
    {
        readonly Id<Issue> _issueId;

        public WorkgroupContextIssuesViewsByIssueId(Id<Issue> issueId)
        {
            _issueId = issueId;
        }

        public System.Linq.Expressions.Expression<System.Func<WorkgroupContextIssuesView, bool>> Expression =>
            view => view.IssueId == _issueId.Value;

        public System.Func<WorkgroupContextIssuesView, bool> Filter => view => view.IssueId == _issueId.Value;
    }
}
