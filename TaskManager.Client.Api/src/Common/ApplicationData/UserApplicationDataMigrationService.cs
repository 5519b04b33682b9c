/*
 * Migrates one user's application data. Migrate opens logging and tracing scopes, builds a
 * dedicated Autofac user scope, and runs the steps in a fixed order, timing and logging each one.
 * The order is: revert not-consented changes, then reset snapshots and rebuild materialized views
 * (only if the profile asks), then run schema migrations, then schedule pending commands inside a
 * recorded state change. Most steps open their own child scope with the registrations they need. A
 * failure stops all later steps, is logged as Critical with the user's id and display name, and is
 * rethrown.
 */
using System.Diagnostics;
using System.Threading;
using Autofac;
using TaskManager.Application;
using TaskManager.Client.Api.Migration;
using TaskManager.EventSourcing.Events;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Extensions.Logging;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Synchronization.StateChanges;
using TaskManager.Infrastructure.Synchronization.Views;
using TaskManager.Infrastructure.Synchronization.Views.Snapshots;

namespace TaskManager.Client.Api.Common.ApplicationData;

using Microsoft.Extensions.Logging;
using System;

public class UserApplicationDataMigrationService : IMigrateUserApplicationData
{
    private readonly ILogger _logger;
    /// <summary>
    /// This is a separate logger category, Migrations.ApplicationData.ExecutionTime, so step
    /// timings can be enabled or filtered apart from the main migration log.
    /// </summary>
    private readonly ILogger _executionTimeLogger;

    public UserApplicationDataMigrationService(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger("Migrations.ApplicationData");
        _executionTimeLogger = loggerFactory.CreateLogger("Migrations.ApplicationData.ExecutionTime");
    }

    public void Migrate(ILifetimeScope rootLifetimeScope, UserProfile profile, ApplicationInfo applicationInfo)
    {
        // These scopes tolerate a null profile through ?., but later steps read profile members
        // directly, so Migrate needs a non-null profile to finish.
        using var _ = _logger.BeginUserScope(profile?.UserId, profile?.InstanceId);
        using var __ = _executionTimeLogger.BeginUserScope(profile?.UserId, profile?.InstanceId);
        // The discarded variables keep the logging and activity scopes open until Migrate returns;
        // using declarations dispose them in reverse order.
        using var ___ = ActivityScope.Start("user-application-data-migrator");
        // The migration scope is disposed when Migrate exits, so every service resolved in it
        // lives only for this one migration run.
        using var migrationScope = rootLifetimeScope.BeginUserLifetimeScope(
            "application-schema-updater",
            profile,
            builder =>
            {
                // The rebuilder is registered as itself, with one instance per scope.
                // RebuildMaterializedViews later resolves it straight from this scope.
                builder.RegisterType<MaterializedViewsRebuilder>().As<MaterializedViewsRebuilder>().InstancePerLifetimeScope();
                // Child scopes below register MaterializedViewsRebuilder.LookupInDbOptions. In
                // Autofac, a registration in a child scope wins over the parent's for any service
                // both provide.
                builder.RegisterType<UseOnlyInMemoryOptions>().AsImplementedInterfaces().InstancePerLifetimeScope();
            }
            )
            .BeginBackgroundServiceScope();

        Log.MigratingApplicationData(_logger);
        try
        {
            // The total time is logged under the same text as
            // AppDataMigrationsSteps.ENTIRE_MIGRATION, and it includes every step timed inside.
            ReportExecutionTime("User app data migration", () => {
                ExecuteApplicationDataMigration(migrationScope, profile, applicationInfo);
            });
            Log.ApplicationDataMigrated(_logger, profile);
        }
        catch (Exception exception)
        {
            // The plain throw keeps the original stack trace, so the caller sees the real failure
            // after the Critical log.
            Log.ApplicationDataMigrationFailed(_logger, profile, exception);
            throw;
        }
    }

    private void ExecuteApplicationDataMigration(
        ILifetimeScope migrationScope,
        UserProfile profile,
        ApplicationInfo applicationInfo)
    {
        // Runs first; if it throws CannotRevertNotConsentedChanges, no later step runs.
        ReportExecutionTime(AppDataMigrationsSteps.REVERT_NOT_CONSENTED_CHANGES, () =>
        {
            RevertNotConsentedChanges(migrationScope);
        });

        // The reset comes before the rebuild, so the views are rebuilt after the snapshots are
        // reset.
        if (profile.RebuildViews)
        {
            ReportExecutionTime(AppDataMigrationsSteps.RESET_MATERIALIZED_VIEWS_SNAPSHOTS, () => { ResetMaterializedViewsSnapshots(migrationScope); });
            ReportExecutionTime(AppDataMigrationsSteps.REBUILD_MATERIALIZED_VIEWS, () => { RebuildMaterializedViews(migrationScope); });
        }

        ReportExecutionTime(AppDataMigrationsSteps.EXECUTE_APP_MIGRATIONS_SCRIPTS, () =>
        {
            ExecuteAppMigrationsScripts(migrationScope, applicationInfo);
        });

        // Scheduling comes last, after the schema migrations have run.
        ReportExecutionTime(AppDataMigrationsSteps.EXECUTE_PENDING_COMMANDS, () =>
        {
            SchedulePendingCommandsExecution(migrationScope, profile);
        });
    }

    private void ExecuteAppMigrationsScripts(ILifetimeScope migrationScope, ApplicationInfo applicationInfo)
    {
        // The child scope and everything resolved in it are disposed when this method returns.
        using var migrationsScope = migrationScope.BeginLifetimeScope("ping:application-schema-migrator", builder =>
        {
            builder.RegisterType<MaterializedViewsRebuilder.LookupInDbOptions>().AsImplementedInterfaces().InstancePerLifetimeScope();
        });
        Log.PerformingDbMigration(_logger);
        PerformApplicationSchemaMigration(migrationsScope, applicationInfo);
    }

    private void RevertNotConsentedChanges(ILifetimeScope migrationScope)
    {
        Log.RevertPendingCommands(_logger);
        using var revertScope = migrationScope.BeginLifetimeScope("ping:revert-pending-commands", builder =>
        {
            builder.RegisterType<MaterializedViewsRebuilder.LookupInDbOptions>().AsImplementedInterfaces().InstancePerLifetimeScope();
        });

        var reverter = revertScope.Resolve<IRevertChanges>();
        // The reverter reports failure by returning false rather than throwing; here that is
        // turned into an exception so the migration stops. CancellationToken.None means the revert
        // cannot be cancelled.
        if (!reverter.RevertNotConsentedChanges(CancellationToken.None))
        {
            Log.PendingCommandsReversionFailed(_logger);
            throw new CannotRevertNotConsentedChanges();
        }
    }

    /// <summary>
    /// Wraps a step in a stopwatch. The finally block logs the time even when the step throws, and
    /// the exception then keeps propagating. For example, a revert that fails after 120 ms logs
    /// "Revert not consented changes took: 120ms" before the failure reaches Migrate.
    /// </summary>
    private void ReportExecutionTime(string operationName, System.Action action)
    {
        var stopWatch = Stopwatch.StartNew();
        try
        {
            action();
        }
        finally
        {
            stopWatch.Stop();
            Log.ExecutionTime(_executionTimeLogger, operationName, stopWatch.ElapsedMilliseconds);
        }
    }

    private void ResetMaterializedViewsSnapshots(ILifetimeScope migrationScope)
    {
        Log.ResettingMaterializedViewsSnapshots(_logger);
        // Unlike the other child scopes, this one adds no registrations and resolves with the
        // migration scope's options.
        using var resettingScope = migrationScope.BeginLifetimeScope("ping:reset-views-snapshots");
        var resetter = resettingScope.Resolve<IResetMaterializedViewsSnapshots>();
        resetter.ResetAll();
    }

    private void RebuildMaterializedViews(ILifetimeScope lifetimeScope)
    {
        Log.RebuildingMaterializedViews(_logger);
        // Resolved from the migration scope itself, so with InstancePerLifetimeScope the same
        // rebuilder instance serves any other resolution in that scope.
        var materializedViewsRebuilder = lifetimeScope.Resolve<MaterializedViewsRebuilder>();
        materializedViewsRebuilder.Rebuild();
    }

    private void SchedulePendingCommandsExecution(ILifetimeScope migrationScope, UserProfile profile)
    {
        Log.ExecutingPendingCommands(_logger);
        using var schedulingScope = migrationScope.BeginLifetimeScope("ping:execute-pending-commands", builder =>
        {
            builder.RegisterType<MaterializedViewsRebuilder.LookupInDbOptions>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.SetupUserScopeServices(profile);
            builder.SetupBackgroundServiceServices();
        });

        var pendingCommands = schedulingScope.Resolve<ISchedulePendingCommandsExecution>();
        var stateChangesLog = schedulingScope.Resolve<StateChangesLog>();

        // The token returned here ties the scheduling to one recorded change for the user. If
        // Schedule throws, MarkChangeFinished is not reached.
        var schedulingToken = stateChangesLog.RecordChangeForUser(profile.UserId, "data-migration");
        pendingCommands.Schedule(CancellationToken.None, schedulingToken, profile);
        stateChangesLog.MarkChangeFinished(profile.UserId, schedulingToken);
    }

    private static void PerformApplicationSchemaMigration(ILifetimeScope lifetimeScope, ApplicationInfo applicationInfo)
    {
        var migrator = lifetimeScope.Resolve<IMigrateSchema>();
        migrator.Migrate(applicationInfo);
    }

    /// <summary>
    /// These texts name each step in the timing log lines.
    /// </summary>
    private class AppDataMigrationsSteps
    {
        public const string ENTIRE_MIGRATION = "User app data migration";
        public const string REVERT_NOT_CONSENTED_CHANGES = "Revert not consented changes";
        public const string RESET_MATERIALIZED_VIEWS_SNAPSHOTS = "Reset materialized vies snapshots";
        public const string REBUILD_MATERIALIZED_VIEWS = "Rebuild materialized views";
        public const string EXECUTE_APP_MIGRATIONS_SCRIPTS = "Execute app migrations scripts";
        public const string EXECUTE_PENDING_COMMANDS = "Execute pending commands";
    }

    /// <summary>
    /// Precompiled LoggerMessage delegates format their templates once. Every event uses id 0 and
    /// is told apart by its event name.
    /// </summary>
    private static class Log
    {
        private static readonly Action<ILogger, Exception> _migratingApplicationDataMessage =
            LoggerMessage.Define(
                LogLevel.Debug,
                new(0, "ApplicationDataMigration"),
                "Migrating application data");

        /// <summary>
        /// The {userId} and {userDisplayName} placeholders are filled from profile.UserId and
        /// profile.DisplayName.
        /// </summary>
        private static readonly Action<ILogger, TaskManager.Common.Id<TaskManager.Domain.Users.User>, string, Exception> _applicationDataMigratedMessage =
            LoggerMessage.Define<TaskManager.Common.Id<TaskManager.Domain.Users.User>, string>(
                LogLevel.Information,
                new(0, "ApplicationDataMigration"),
                "Application data migrated for user {userId}({userDisplayName})");

        private static readonly Action<ILogger, TaskManager.Common.Id<TaskManager.Domain.Users.User>, string, Exception> _applicationDataMigrationFailedMessage =
            LoggerMessage.Define<TaskManager.Common.Id<TaskManager.Domain.Users.User>, string>(
                LogLevel.Critical,
                new(0, "ApplicationDataMigration"),
                "Application data migration failed for user {userId}({userDisplayName})");

        private static readonly Action<ILogger, Exception> _migratingDbSchemaMessage =
            LoggerMessage.Define(
                LogLevel.Debug,
                new(0, "DatabaseSchemaMigration"),
                "Migrating database schema");

        private static readonly Action<ILogger, Exception> _rebuildingMaterializedViewsMessage =
            LoggerMessage.Define(
                LogLevel.Debug,
                new(0, "MaterializedViewsRebuilding"),
                "Rebuilding materialized");

        private static readonly Action<ILogger, Exception> _revertingPendingCommandsMessage =
            LoggerMessage.Define(
                LogLevel.Debug,
                new(0, "RevertingPendingCommands"),
                "Reverting pending commands");

        private static readonly Action<ILogger, Exception> _pendingCommandsReversionFailedMessage =
            LoggerMessage.Define(
                LogLevel.Debug,
                new(0, "PendingCommandsReversionFailed"),
                "Pending commands reversion failed for user");

        private static readonly Action<ILogger, Exception> _resettingViewsSnapshotsMessage =
            LoggerMessage.Define(
                LogLevel.Debug,
                new(0, "ResettingViewsSnapshots"),
                "Resetting materialized views snapshots");

        private static readonly Action<ILogger, Exception> _executingPendingCommandsMessage =
            LoggerMessage.Define(
                LogLevel.Debug,
                new(0, "ExecutingPendingCommands"),
                "Executing pending commands for user");

        /// <summary>
        /// Logged at Trace, so timings appear only when Trace is enabled for the ExecutionTime
        /// category.
        /// </summary>
        private static readonly Action<ILogger, string, long, Exception> _executionTimeMessage =
            LoggerMessage.Define<string, long>(
                LogLevel.Trace,
                new(0, "ExecutionTime"),
                "{operationName} took: {timeSpentInMillis}ms");

        public static void MigratingApplicationData(ILogger logger)
        {
            _migratingApplicationDataMessage(logger, null);
        }

        public static void ApplicationDataMigrationFailed(ILogger logger, UserProfile profile, Exception exception)
        {
            // This reads profile directly, so it needs a non-null profile.
            _applicationDataMigrationFailedMessage(logger, profile.UserId, profile.DisplayName, exception);
        }

        public static void ApplicationDataMigrated(ILogger logger, UserProfile profile)
        {
            _applicationDataMigratedMessage(logger, profile.UserId, profile.DisplayName, null);
        }

        public static void PerformingDbMigration(ILogger logger)
        {
            _migratingDbSchemaMessage(logger, null);
        }

        public static void RebuildingMaterializedViews(ILogger logger)
        {
            _rebuildingMaterializedViewsMessage(logger, null);
        }

        public static void RevertPendingCommands(ILogger logger)
        {
            _revertingPendingCommandsMessage(logger, null);
        }

        public static void PendingCommandsReversionFailed(ILogger logger)
        {
            _pendingCommandsReversionFailedMessage(logger, null);
        }

        public static void ResettingMaterializedViewsSnapshots(ILogger logger)
        {
            _resettingViewsSnapshotsMessage(logger, null);
        }

        public static void ExecutingPendingCommands(ILogger logger)
        {
            _executingPendingCommandsMessage(logger, null);
        }

        public static void ExecutionTime(ILogger logger, string operationName, long timeInMilliseconds)
        {
            _executionTimeMessage(logger, operationName, timeInMilliseconds, null);
        }
    }
}
