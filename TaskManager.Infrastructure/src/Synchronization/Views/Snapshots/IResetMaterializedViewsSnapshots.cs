/*
 * Declares a reset of view snapshots, either for all views or for one IView type.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.Synchronization.Views.Snapshots;

public interface IResetMaterializedViewsSnapshots
{
    void ResetAll();
    void ResetFor<TView>() where TView : IView;
}
