using System;

namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// Resolves a query's parameters for one query run; disposed when the query returns.
    /// </summary>
    public interface IQueryScope : IDisposable
    {
        object Resolve(Type serviceType);
    }
}
