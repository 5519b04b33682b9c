/*
 * Chooses how to react when pushing local changes conflicts with remote state, keeping a per-user
 * count of such conflicts. Above 100 counted conflicts, it hands over to a resolver that disables
 * synchronization. Otherwise it checks whether the push failed on a remote version change and
 * either remote changes were fetched or the host is not Production. If so, it bumps the count, and
 * on every second conflict it invalidates the stored remote stream state and notifies the stream
 * monitor. It then delegates to the revert resolver and returns that resolver's result.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization.Phases;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

namespace TaskManager.Infrastructure.Synchronization.ConflictsResolution;

public class PushConflictsResolutionPolicy : IResolvePushConflictPolicy
{
    private readonly ICreatePushConflictResolver _conflictResolverFactory;
    private readonly ICreateConflictedPushOperationsCounter _conflictedPushOperationsCounterFactory;
    private readonly IObserveRemoteEventsStreams<Id<User>> _remoteEventsStreamsMonitor;
    private readonly IStoreRemoteStreamsState _remoteStreamsState;
    private readonly IHostEnvironment _environment;
    private readonly ILogger _logger;

    public PushConflictsResolutionPolicy(
        ICreatePushConflictResolverLogger loggerFactory,
        ICreatePushConflictResolver conflictResolverFactory,
        ICreateConflictedPushOperationsCounter conflictedPushOperationsCounterFactory,
        IStoreRemoteStreamsState remoteStreamsState,
        IHostEnvironment environment,
        IObserveRemoteEventsStreams<Id<User>> remoteEventsStreamsMonitor)
    {
        _logger = loggerFactory.Create();
        _conflictResolverFactory = conflictResolverFactory;
        _conflictedPushOperationsCounterFactory = conflictedPushOperationsCounterFactory;
        _remoteStreamsState = remoteStreamsState;
        _environment = environment;
        _remoteEventsStreamsMonitor = remoteEventsStreamsMonitor;
    }

    public bool Resolve(
        PhaseResult<IPushChangesData> pushLocalChangesResult,
        PhaseResult<StreamTypesRemoteChanges> fetchChangesResult,
        StateSynchronizationContext context)
    {
        ICountConflictedPushOperations countConflicts = _conflictedPushOperationsCounterFactory.Create(context.UserId);
        IResolvePushConflict resolver;

        // The count is read once, before any increment. Example: at 101 the
        // disable-synchronization resolver is used, and neither the count nor the remote state is
        // touched.
        var conflictedPushCount = countConflicts.Value;
        if (conflictedPushCount > 100)
        {
            Log.CircuitBreakerActivated(_logger, conflictedPushCount);
            resolver = _conflictResolverFactory.CreateDisableSynchronizationResolver();
        }
        else
        {
            var pushFailedBecauseRemoteVersionChanged = PushFailedBecauseRemoteVersionChanged(pushLocalChangesResult);
            var fetchedRemoteChanges = AnyRemoteChangesFetched(fetchChangesResult);
            // Outside Production, a version conflict is counted even when the fetch brought no
            // changes.
            var showConflictResolutionToUser = !_environment.IsProduction();

            if (pushFailedBecauseRemoteVersionChanged && (fetchedRemoteChanges || showConflictResolutionToUser))
            {
                // Parity is taken from the count before this increment. At 0 nothing is
                // invalidated and the count becomes 1; at 1 the remote state is invalidated and
                // the count becomes 2. Every second counted conflict therefore invalidates.
                var remoteChangesAlreadyUsed = RemoteDataAlreadyUsed(conflictedPushCount);
                if (remoteChangesAlreadyUsed)
                {
                    // Invalidate runs before NotifyChanged, so the monitor is notified only after
                    // the user's stored stream state has been invalidated.
                    _remoteStreamsState.Invalidate(context.UserId);
                    _remoteEventsStreamsMonitor.NotifyChanged(context.UserId);
                }

                countConflicts.Increment();
            }

            // The revert resolver runs whether or not a conflict was counted; it applies its own
            // test for whether a revert is needed.
            resolver = _conflictResolverFactory.CreateRevertConflictingChangesResolver();
        }

        return resolver.Resolve(pushLocalChangesResult, fetchChangesResult, context);
    }

    /// <summary>
    /// True for odd counts such as 1, 3 and 5.
    /// </summary>
    private static bool RemoteDataAlreadyUsed(int conflictedPushCount)
    {
        return conflictedPushCount % 2 == 1;
    }

    private static bool AnyRemoteChangesFetched(PhaseResult<StreamTypesRemoteChanges> fetchChangesResult)
    {
        // A failed fetch counts as having no changes, and its Data is not read.
        return fetchChangesResult.IsSuccessful && fetchChangesResult.Data.HasAnyChanges();
    }

    private bool PushFailedBecauseRemoteVersionChanged(PhaseResult<IPushChangesData> result)
    {
        // Requires a failed push that still carries data flagged with a version change. A failed
        // push without data counts as some other failure.
        return !result.IsSuccessful && result.Data != null && result.Data.VersionChangedExceptionOccured;
    }

    private static class Log
    {
        private const LogLevel CircuitBreakerActivatedLoggingLevel = LogLevel.Trace;

        private static readonly Action<ILogger, int, Exception?> CircuitBreakerActivatedMessage =
            LoggerMessage.Define<int>(CircuitBreakerActivatedLoggingLevel, new EventId(0, nameof(CircuitBreakerActivated)),
                "Synchronization circuit breaker activated. Attempts count: {AttemptsCount}");

        public static void CircuitBreakerActivated(ILogger logger, int attemptsCount)
        {
            if (logger.IsEnabled(CircuitBreakerActivatedLoggingLevel))
                CircuitBreakerActivatedMessage(logger, attemptsCount, null);
        }
    }
}
