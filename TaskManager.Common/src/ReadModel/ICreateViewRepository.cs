using System;

namespace TaskManager.Common.ReadModel
{
    public interface ICreateViewRepository
    {
        /// <summary>
        /// Creates the view repository for the given view type.
        /// </summary>
        IViewRepository Create(Type type);
    }
}
