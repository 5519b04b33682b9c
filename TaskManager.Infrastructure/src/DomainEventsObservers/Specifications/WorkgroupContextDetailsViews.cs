/*
 * Builds the single by-id specification for WorkgroupContextDetailsView through By.ViewId. It
 * derives the ViewId from the context id with ViewId.FromEntityId and matches views whose
 * WorkgroupContextId equals that id's value. Unlike the list-style specifications, it offers no
 * Filter delegate.
 */
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.ReadModel.WorkgroupContexts.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

static class WorkgroupContextDetailsViews
{
    public static class By
    {
        public static IViewByIdSpecification<WorkgroupContextDetailsView> ViewId(
            Id<WorkgroupContext> contextId) =>
            new WorkgroupContextDetailsByViewId(contextId);
    }

    class WorkgroupContextDetailsByViewId : IViewByIdSpecification<WorkgroupContextDetailsView>
    {
        readonly Id<WorkgroupContext> _contextId;

        public WorkgroupContextDetailsByViewId(Id<WorkgroupContext> contextId)
        {
            _contextId = contextId;
            // The key and the predicate both derive from the one context id passed in.
            ViewId = TaskManager.Common.ReadModel.ViewId.FromEntityId<WorkgroupContext>(contextId);
        }

        public System.Linq.Expressions.Expression<System.Func<WorkgroupContextDetailsView, bool>> Expression =>
            view => view.WorkgroupContextId == _contextId.Value;

        public TaskManager.Common.ReadModel.ViewId ViewId { get; }
    }
}
