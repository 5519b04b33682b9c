using System.Collections.Generic;

namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// Reads and writes views of type T, tracked until the unit of work saves them.
    /// </summary>
    public interface IViewRepository<T>
    {
        IEnumerable<T> GetMatching(IViewSpecification<T> specification);

        T GetSingleOrDefault(IViewSpecification<T> specification);

        T GetFirstOrDefault(IViewSpecification<T> specification);

        T GetByViewId(IViewByIdSpecification<T> viewIdSpecification);

        void Add(T view);

        void MarkAsInitialized(T view);

        void Update(T view);

        void Remove(T view);

        T CreateOrRestore(string viewId);
    }
}
