using System.Collections.Generic;

namespace TaskManager.Common.ReadModel
{
    /// <summary>
    /// Reads and writes the views of type T.
    /// </summary>
    public interface IViewRepository<T> where T : class, IView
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
