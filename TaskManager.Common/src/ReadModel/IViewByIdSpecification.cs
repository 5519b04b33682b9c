using System;
using System.Linq.Expressions;

namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// Selects the one view with the given ViewId.
    /// </summary>
    public interface IViewByIdSpecification<TView>
    {
        ViewId ViewId { get; }
        Expression<Func<TView, bool>> Expression { get; }
    }
}
