/*
 * Applies a set of ViewsChanges through a materialized-view observer.
 */
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.Synchronization.Effects.MaterializedViews;

public interface IObserverMaterializedViewsChanges
{
    void Apply(ViewsChanges viewsChanges);
}
