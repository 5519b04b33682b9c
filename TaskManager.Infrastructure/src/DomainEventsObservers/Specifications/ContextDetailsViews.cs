/*
 * Creates the by-id specification for a context's details view: the context id becomes both a
 * predicate on the view's ContextId and a ViewId derived from that id.
 */
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Contexts;
using TaskManager.ReadModel.Contexts.Views;
using static System.FormattableString;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

internal static class ContextDetailsViews
{
    public static class By
    {
        public static IViewByIdSpecification<ContextDetailsView> ViewId(Id<Context> contextId)
        {
            return new ContextDetailsByViewId(contextId);
        }
    }

    private class ContextDetailsByViewId : IViewByIdSpecification<ContextDetailsView>
    {
        public ContextDetailsByViewId(Id<Context> contextId)
        {
            _contextId = contextId;
            // ViewId and the ContextId predicate are both derived from the constructor's
            // contextId, so a direct key lookup and an expression query reach the same view.
            ViewId = Common.ReadModel.ViewId.FromEntityId(contextId);
        }

        public System.Linq.Expressions.Expression<Func<ContextDetailsView, bool>> Expression => view =>
            view.ContextId == _contextId.Value;

        public ViewId ViewId { get; }

        private readonly Id<Context> _contextId;
    }
}
