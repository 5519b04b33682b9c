/*
 * Declares a builder of MaterializedViewsSnapshotsResetQuery, either for all views or for one
 * given view Type.
 */
using System;

namespace TaskManager.Infrastructure.Synchronization.Views.Snapshots;

public interface IBuildMaterializedViewsSnapshotsResetQuery
{
    MaterializedViewsSnapshotsResetQuery BuildQueryForAllViews();
    MaterializedViewsSnapshotsResetQuery BuildQueryForType(Type type);
}
