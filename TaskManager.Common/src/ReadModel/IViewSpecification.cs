using System;
using System.Linq.Expressions;

namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// Selects views: Expression for query providers, Filter for views held in memory.
    /// </summary>
    public interface IViewSpecification<TView>
    {
        Expression<Func<TView, bool>> Expression { get; }
        Func<TView, bool> Filter { get; }
    }
}
