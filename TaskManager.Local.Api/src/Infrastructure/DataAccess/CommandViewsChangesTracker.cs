/*
 * Local variant of the command views changes tracker; it only passes the materialized views
 * context and the change detector to its base class and adds no logic of its own.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Infrastructure.Synchronization.Views.Changelog;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

internal class CommandViewsChangesTracker : BaseCommandViewsChangesTracker
{
    public CommandViewsChangesTracker(MaterializedViewsContext context, IDetectMaterializedViewsChanges materializedViewChangesDetector)
        : base(context, materializedViewChangesDetector) { }
}
