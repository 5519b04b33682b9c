/*
 * Specification that selects the cycle activation view whose ViewId equals the given id. It
 * exposes the match as an expression tree.
 */
using System.Linq.Expressions;
using CycleActivationsView = TaskManager.ReadModel.CycleActivations.CycleActivationsView;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.CycleActivations;

public class CycleActivationByViewId : IViewByIdSpecification<CycleActivationsView>
{
    public CycleActivationByViewId(ViewId viewId)
    {
        ViewId = viewId;
    }

    public Expression<Func<CycleActivationsView, bool>> Expression
    {
        get
        {
            // The lambda reads ViewId.Value when the expression is evaluated, not when the
            // property is called.
            return x => x.ViewId == ViewId.Value;
        }
    }

    public ViewId ViewId { get; }
}
