/*
 * Applies changelog entries to the emitted snapshot rows. In the batch path, each command's
 * entries are applied and removed from the changelog, then saved once per command with the
 * correlation token. A failing command is logged and the rest of the batch still runs. In the
 * views path, each view becomes an "Upsert" entry and is applied, with no changelog removal and no
 * SaveChanges in this method. For each entry, Upsert creates or updates the snapshot, Delete
 * removes an existing one, and any other reason does nothing.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Commands.ViewsChangelog;
using TaskManager.Infrastructure.Synchronization.Views.Changelog;

namespace TaskManager.Infrastructure.Views.Snapshots
{
    public class MaterializedViewsSnapshotsService : ITakeMaterializedViewsSnapshots
    {
        private readonly ILogger _logger;
        private readonly IMaterializedViewsChangelog _materializedViewsChangelog;
        private readonly IBuildMaterializedViewSnapshotType _snapshotTypeBuilder;
        private readonly IApplyChangelogEntryToViewSnapshot _materializedViewChangesApplicator;
        private readonly IMaterializedViewsSnapshotsRepository _materializedViewsSnapshots;
        private readonly IMaterializedViewsUnitOfWork _materializedViewsUnitOfWork;
        private readonly IBuildMaterializedViewsChangelogEntry _viewsChangelogEntryBuilder;


        public MaterializedViewsSnapshotsService(ILoggerFactory loggerFactory,
            IMaterializedViewsChangelog materializedViewsChangelog,
            IBuildMaterializedViewSnapshotType snapshotTypeBuilder,
            IApplyChangelogEntryToViewSnapshot materializedViewChangesApplicator,
            IMaterializedViewsSnapshotsRepository materializedViewsSnapshots,
            IMaterializedViewsUnitOfWork materializedViewsUnitOfWork, 
            IBuildMaterializedViewsChangelogEntry viewsChangelogEntryBuilder)
        {
            // Logger category is fixed to this string rather than derived from the class type.
            _logger = loggerFactory.CreateLogger("MaterializedViews.SnapshotsMaker");
            _materializedViewsChangelog = materializedViewsChangelog;
            _snapshotTypeBuilder = snapshotTypeBuilder;
            _materializedViewChangesApplicator = materializedViewChangesApplicator;
            _materializedViewsSnapshots = materializedViewsSnapshots;
            _materializedViewsUnitOfWork = materializedViewsUnitOfWork;
            _viewsChangelogEntryBuilder = viewsChangelogEntryBuilder;
        }


        public void TakeMaterializedViewsSnapshots(IStateChangeCorrelationToken correlationToken, CommandsBatch batch)
        {
            foreach (var command in batch.Commands)
            {
                try
                {
                    // ToList takes the command's changes once, so the Remove calls below act on a
                    // fixed list.
                    var changes = _materializedViewsChangelog.GetChangesByCommand(command).ToList();
                    // A command without changes is skipped and the loop goes on to the next
                    // command in the same batch.
                    if (!changes.Any())
                        continue;

                    foreach (var changelogEntry in changes)
                    {
                        ApplyChangelogToSnapshot(changelogEntry);
                        // Each entry is removed from the changelog right after it is applied,
                        // within the same per-command pass and before SaveChanges.
                        _materializedViewsChangelog.Remove(changelogEntry);
                    }

                    // One SaveChanges per command. An exception anywhere in this command's work
                    // skips it and goes to the catch below.
                    _materializedViewsUnitOfWork.SaveChanges(new MaterializedViewsChangeDescriptor
                    {
                        CorrelationToken = correlationToken
                    });
                }
                catch (Exception e)
                {
                    // Logs the command id and runtime type name, then moves on to the next command
                    // in the batch.
                    Log.TakingSnapshotFailed(_logger, command, e);
                }
            }

        }

        public void TakeMaterializedViewsSnapshots(IEnumerable<IEventsBasedView> views)
        {
            try
            {
                // Count() is used only to size the list. The views sequence is enumerated again by
                // the loop below.
                var changes = new List<IViewChangelogEntry>(views.Count());

                foreach (var view in views)
                {
                    var changelogEntry = _viewsChangelogEntryBuilder.BuildLogEntry(view);
                    // Forcing "Upsert" makes ApplyChangelogToSnapshot create the snapshot if it is
                    // missing or overwrite it if it exists.
                    changelogEntry.ChangeReason = "Upsert";

                    changes.Add(changelogEntry);
                }

                // Every entry is built before any is applied. One exception stops the remaining
                // entries and is logged once for the whole call.
                foreach (var changelogEntry in changes)
                    ApplyChangelogToSnapshot(changelogEntry);
            }
            catch (Exception e)
            {
                Log.TakingViewsSnapshotFailed(_logger, e);
            }
        }


        private void ApplyChangelogToSnapshot(
            IViewChangelogEntry changelogEntry)
        {
            // The lookup runs before the reason check, so Delete entries need the same key
            // predicate as Upserts.
            var snapshot = _materializedViewsSnapshots
                .GetSnapshotForChangelogEntry(changelogEntry);

            if (changelogEntry.ChangeReason == "Upsert")
            {
                if (snapshot is null)
                {
                    var changelogType = changelogEntry.GetType();
                    // Same type resolution as the repository uses for the lookup, so the new row
                    // belongs to the set that was just queried.
                    var snapshotType = _snapshotTypeBuilder.BuildForChangelogType(changelogType);
                    // Relies on the public parameterless constructor emitted by the snapshot type
                    // builder.
                    snapshot = (IViewSnapshot)Activator.CreateInstance(snapshotType)!;

                    // Values are copied before Add, so the row is staged with its key and data
                    // already set.
                    _materializedViewChangesApplicator.ApplyEntry(snapshot, changelogEntry);

                    _materializedViewsSnapshots.Add(snapshot);
                }
                else
                {
                    _materializedViewChangesApplicator.ApplyEntry(snapshot, changelogEntry);

                    _materializedViewsSnapshots.Update(snapshot);
                }
            }
            else if (changelogEntry.ChangeReason == "Delete")
            {
                // Deleting an entry with no existing snapshot does nothing. Reasons are compared
                // as exact, case-sensitive strings.
                if (snapshot is not null)
                    _materializedViewsSnapshots.Delete(snapshot);
            }
        }



        private static class Log
        {
            /// <summary>
            /// Delegates are precompiled with LoggerMessage.Define. Both messages share EventId 0
            /// with the name "SnapshotFailed".
            /// </summary>
            private static readonly Action<ILogger, long, string, Exception> _snapshotFailedMessage =
                LoggerMessage.Define<long, string>(LogLevel.Error, new EventId(0, "SnapshotFailed"),
                    "Snapshot taking failed for command {commandId} ({commandType})");

            private static readonly Action<ILogger, Exception> _changedViewsSnapshotFailedMessage =
                LoggerMessage.Define(LogLevel.Error, new EventId(0, "SnapshotFailed"),
                    "Fail when taking snapshot for changed views");


            public static void TakingSnapshotFailed(ILogger logger, ICommand command, Exception exception)
            {
                // The exception goes to the logger along with the command id and the command's
                // runtime type name.
                _snapshotFailedMessage(logger, command.CommandId, command.GetType().Name,  exception);
            }

            public static void TakingViewsSnapshotFailed(ILogger logger, Exception exception)
            {
                _changedViewsSnapshotFailedMessage(logger, exception);
            }
        }
    }
}
