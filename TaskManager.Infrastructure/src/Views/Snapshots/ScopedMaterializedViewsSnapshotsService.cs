/*
 * Runs MaterializedViewsSnapshotsService inside child Autofac lifetime scopes tagged
 * "ping:command-snapshots". Each command in a batch gets its own scope and its own resolved
 * service, which are disposed when that command is done. A set of views is processed in a single
 * scope.
 */
using System.Collections.Generic;
using Autofac;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Views.Snapshots
{
    public class ScopedMaterializedViewsSnapshotsService : ITakeMaterializedViewsSnapshots
    {
        private readonly ILifetimeScope _rootLifetimeScope;
        
        
        public ScopedMaterializedViewsSnapshotsService(ILifetimeScope rootLifetimeScope)
        {
            _rootLifetimeScope = rootLifetimeScope;
        }


        public void TakeMaterializedViewsSnapshots(
            IStateChangeCorrelationToken correlationToken, 
            CommandsBatch batch)
        {
            foreach (var command in batch.Commands)
            {
                // Declared inside the loop, so each scope is disposed at the end of its iteration,
                // before the next command starts.
                using var scope = _rootLifetimeScope.BeginLifetimeScope("ping:command-snapshots");

                scope.Resolve<MaterializedViewsSnapshotsService>()
                    .TakeMaterializedViewsSnapshots(
                        correlationToken,
                        new CommandsBatch(batch.Id, new[] { command }));
            }
        }

        public void TakeMaterializedViewsSnapshots(
            IEnumerable<IEventsBasedView> views)
        {
            // All views share one scope and one service instance for the whole call.
            using var scope = _rootLifetimeScope.BeginLifetimeScope("ping:command-snapshots");

            scope.Resolve<MaterializedViewsSnapshotsService>()
                .TakeMaterializedViewsSnapshots(views);
        }
    }
}
