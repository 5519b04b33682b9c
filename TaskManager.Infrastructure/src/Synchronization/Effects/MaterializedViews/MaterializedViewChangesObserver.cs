/*
 * Adapts the untyped Apply(ViewsChanges) entry point to a typed one: the incoming changes are
 * wrapped in ViewsChanges<T> and handed to the subclass override.
 */
using TaskManager.Common.ReadModel;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.Synchronization.Effects.MaterializedViews;

public abstract class MaterializedViewChangesObserver<T> : IObserverMaterializedViewsChanges<T>
    where T : IView
{
    protected abstract void Apply(ViewsChanges<T> viewsChanges);

    public void Apply(ViewsChanges viewsChanges)        
    {
        var typedViewChanges = new ViewsChanges<T>(viewsChanges);
        Apply(typedViewChanges);
    }
}
