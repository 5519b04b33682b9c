using System;

namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// Gives the repository of a view type known only at run time.
    /// </summary>
    public interface ICreateViewRepository
    {
        IViewRepository Create(Type type);
    }
}
