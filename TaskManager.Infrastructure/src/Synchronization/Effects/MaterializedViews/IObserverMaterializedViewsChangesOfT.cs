using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.Synchronization.Effects.MaterializedViews;

/// <summary>
/// Observes the changes of the views of type T; resolved per view type by the observers factory.
/// </summary>
public interface IObserverMaterializedViewsChanges<T> : IObserverMaterializedViewsChanges
    where T : IView
{
}
