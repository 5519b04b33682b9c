/*
 * Builds the lookup specification for a cycle's details view: the By.ViewId factory wraps a cycle
 * id in a private specification whose predicate matches views whose Id equals that id's value.
 */
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Cycles;
using TaskManager.ReadModel.Cycles;
using static System.FormattableString;

namespace TaskManager.Infrastructure.DomainEventsObservers;

internal static class CycleDetailsViews
{
    internal static class By
    {
        public static IViewByIdSpecification<CycleDetailsView> ViewId(Id<Cycle> cycleId)
        {
            return new CycleDetailsViewByViewId(cycleId);
        }
    }

    private class CycleDetailsViewByViewId : EntityIdAsViewIdSpecification<Cycle, CycleDetailsView>
    {
        public CycleDetailsViewByViewId(Id<Cycle> entityId) : base(entityId)
        {
        }

        /// <summary>
        /// _entityId comes from the base class, and each read of this property builds a fresh
        /// expression tree.
        /// </summary>
        public override System.Linq.Expressions.Expression<Func<CycleDetailsView, bool>> Expression => view =>
            view.Id == _entityId.Value;
    }
}
