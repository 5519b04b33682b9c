/*
 * Runs a background job that fetches remote changes for the current user profile and writes them
 * to the remote streams state store. CanRun gates each run: the first call passes at once, and
 * later calls wait until the streams-changed signal or a base-class handle fires, or the wait
 * times out. ExecuteJob checks the profile, takes the communication lock, resolves the fetch phase
 * from a per-user lifetime scope and runs it with a new correlation token. It stores a successful
 * result, then notifies observers after the lock is released.
 */
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Extensions.Hosting;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using TaskManager.Infrastructure.Synchronization.SynchronizationLimits;

namespace TaskManager.Local.Api.Infrastructure.Synchronization;

public class FetchRemoteChangesHostedService : IntervalJobHostedService
{
    private readonly ILifetimeScope _rootScope;
    private readonly IStoreRemoteStreamsState _remoteChangesStore;
    private readonly IObserveRemoteChangesFetch<Id<User>> _remoteChangesFetchObserver;
    private readonly IUserProfilesService _userProfiles;
    private readonly ILimitCesOperations _limitCesOperations;
    /// <summary>
    /// Handles waited on besides those of the base class. It holds only the monitor's
    /// streams-changed signal, captured once at construction.
    /// </summary>
    private readonly WaitHandle[] _synchronizationWaitHandles;
    /// <summary>
    /// True until the first CanRun call, so the first fetch starts without waiting for any signal.
    /// </summary>
    private bool _isFirstRun;

    public FetchRemoteChangesHostedService(
        ILifetimeScope rootScope,
        IObserveRemoteEventsStreams<Id<User>> remoteEventsStreamsMonitor,
        IStoreRemoteStreamsState remoteChangesStore,
        ILoggerFactory loggerFactory,
        IUserProfilesService userProfiles,
        IObserveRemoteChangesFetch<Id<User>> remoteChangesFetchObserver,
        ILimitCesOperations limitCesOperations) : base(CreateLogger(loggerFactory), TimeSpan.FromMinutes(2))
    {
        _rootScope = rootScope;
        _remoteChangesStore = remoteChangesStore;
        _userProfiles = userProfiles;
        _remoteChangesFetchObserver = remoteChangesFetchObserver;
        _limitCesOperations = limitCesOperations;
        _isFirstRun = true;

        _synchronizationWaitHandles =
        [
            remoteEventsStreamsMonitor.StreamsChangedSignal
        ];
    }

    protected override void ExecuteJob(CancellationToken cancellationToken)
    {
        using var activity = ActivityScope.Start("background-fetch-remote-changes");

        var userProfile = _userProfiles.GetCurrentUserProfile();

        // Each of the four checks below ends the run with only a debug log. The store is left
        // untouched and no observer is notified; the next wake tries again.
        if (userProfile == null)
        {
            Log.NoUserProfile(Logger);
            return;
        }

        if (!userProfile.HasSynchronizationEnabled)
        {
            Log.CurrentUserProfileSynchronizationDisabled(Logger);
            return;
        }

        if (!userProfile.HasSchemaUpgraded)
        {
            Log.UserProfileNotMigrated(Logger);
            return;
        }

        if (!userProfile.IsInitialized)
        {
            Log.UserProfileNotInitialized(Logger);
            return;
        }

        var hasChanges = false;
        // The lock is held across scope creation, the fetch and the store write. It is released
        // before observers are notified below.
        using (_limitCesOperations.AcquireCommunicationLock(cancellationToken))
        {
            // The scope is bound to this profile and registers DirectFetchRemoteChangesPhase under
            // its interfaces for this scope only. It is created before the try, so an exception
            // here is not caught by the handler below.
            using var scope = _rootScope.BeginUserLifetimeScope(
                "background-service:synchronization:fetch_remote",
                userProfile,
                builder => builder.RegisterType<DirectFetchRemoteChangesPhase>().AsImplementedInterfaces().InstancePerLifetimeScope());

            try
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                // The profile already passed its own IsInitialized check above; this check asks
                // the service instead. If the service reports not initialized while the store
                // already holds data for this user, the run returns before anything is written,
                // and the stored data stays as it is.
                if (!_userProfiles.IsInitialized() && _remoteChangesStore.HasAnyDataForUser(userProfile.UserId))
                {
                    Log.UserProfileDuringInitialRestore(Logger);
                    return;
                }

                var fetchPhase = scope.Resolve<IFetchRemoteChangesPhase>();

                Log.Fetching(Logger);

                // A new correlation token is created for every fetch, so each run's changes carry
                // their own identifier.
                using var context = new StateSynchronizationContext(
                    cancellationToken,
                    new FetchStateChangeCorrelationToken(),
                    userProfile.UserId);

                try
                {
                    // The context is a logout observer only while the fetch runs. The finally
                    // block unregisters it on every path, including the early return on
                    // cancellation and any exception.
                    _userProfiles.RegisterUserLogoutObserver(userProfile.UserId, context);
                    var result = fetchPhase.Execute(context);

                    // A cancelled fetch stores nothing and notifies no one, even when the phase
                    // returned data.
                    if (context.IsCancellationRequested)
                    {
                        return;
                    }

                    if (result.IsSuccessful)
                    {
                        Log.InsertingFetchedChangesToCache(Logger);
                        // hasChanges is set only after Set returns, so a throwing write leaves it
                        // false and no observer is notified.
                        _remoteChangesStore.Set(userProfile.UserId, result.Data);
                        Log.FetchedChangesInsertedToCache(Logger);
                        hasChanges = true;
                    }
                    else
                    {
                        Log.FetchChangesFailed(Logger);
                    }
                }
                finally
                {
                    _userProfiles.UnregisterUserLogoutObserver(userProfile.UserId, context);
                }
            }
            catch (Exception exc)
            {
                // Exceptions from resolution, the fetch or the store write are logged and
                // swallowed, so the job loop keeps running.
                Log.ErrorFetchingChanges(Logger, exc);
            }
        }

        if (hasChanges)
            _remoteChangesFetchObserver.NotifyChanged(userProfile.UserId);
    }

    private static ILogger CreateLogger(ILoggerFactory loggerFactory)
    {
        return loggerFactory.CreateLogger("FetchRemoteChanges.Host");
    }

    /// <summary>
    /// The first call returns true without waiting. On later calls, any result other than the last
    /// index returns true, including a timeout, which WaitAny reports as WaitHandle.WaitTimeout.
    /// For example, with the streams signal at index 0 and two base handles, index 2 counts as
    /// stop: a streams change returns 0 and runs a fetch, while a wake at 2 returns false.
    /// </summary>
    protected override bool CanRun()
    {
        if (_isFirstRun)
        {
            _isFirstRun = false;
            return true;
        }

        var waitHandles = GetWaitHandles();
        int waitResult;
        try
        {
            waitResult = WaitHandle.WaitAny(waitHandles, WaitTimeout);
        }
        catch (ThreadInterruptedException)
        {
            // The thread was interrupted by StopAsync after the join timed out; end the loop.
            return false;
        }
        Log.WaitFinished(Logger, waitResult);

        // The last handle of the combined array is treated as the stop signal. WaitAny reports the
        // lowest signalled index, so a streams change signalled together with it still runs the
        // job.
        var cancellationWaitHandleIndex = waitHandles.Length - 1;
        return waitResult != cancellationWaitHandleIndex;
    }

    /// <summary>
    /// Rebuilt on every call: this service's handles come first, followed by the base handles.
    /// Union drops any handle that appears twice.
    /// </summary>
    protected override WaitHandle[] GetWaitHandles()
    {
        return _synchronizationWaitHandles
            .Union(base.GetWaitHandles())
            .ToArray();
    }

    /// <summary>
    /// LoggerMessage delegates are created once, so each call reuses a parsed template. Every event
    /// uses id 0 and is told apart by its name.
    /// </summary>
    private static class Log
    {
        public static void NoUserProfile(ILogger logger)
        {
            _noUserProfile(logger, null);
        }

        public static void CurrentUserProfileSynchronizationDisabled(ILogger logger)
        {
            _currentUserProfileSynchronizationDisabled(logger, null);
        }

        public static void UserProfileNotMigrated(ILogger logger)
        {
            _userProfileNotMigrated(logger, null);
        }

        public static void UserProfileDuringInitialRestore(ILogger logger)
        {
            _userProfileDuringInitialRestore(logger, null);
        }

        public static void Fetching(ILogger logger)
        {
            _fetching(logger, null);
        }

        public static void InsertingFetchedChangesToCache(ILogger logger)
        {
            _insertingFetchedChangesToCache(logger, null);
        }

        public static void FetchedChangesInsertedToCache(ILogger logger)
        {
            _fetchedChangesInsertedToCache(logger, null);
        }

        public static void FetchChangesFailed(ILogger logger)
        {
            _fetchChangesFailed(logger, null);
        }

        public static void ErrorFetchingChanges(ILogger logger, Exception exc)
        {
            _errorFetchingChanges(logger, exc);
        }

        public static void WaitFinished(ILogger logger, int index)
        {
            _waitFinished(logger, index, null);
        }

        public static void UserProfileNotInitialized(ILogger logger)
        {
            _userProfileNotInitialized(logger, null);
        }

        private static readonly Action<ILogger, Exception?> _noUserProfile =
            LoggerMessage.Define(LogLevel.Debug, new EventId(0, "NoUserProfile"), "No current user profile present, returning");

        private static readonly Action<ILogger, Exception?> _currentUserProfileSynchronizationDisabled =
            LoggerMessage.Define(LogLevel.Debug, new EventId(0, "CurrentUserProfileSynchronizationDisabled"), "Current user synchronization disabled, returning");

        private static readonly Action<ILogger, Exception?> _userProfileNotMigrated =
            LoggerMessage.Define(LogLevel.Debug, new EventId(0, "UserProfileNotMigrated"), "User profile not migrated, returning");

        private static readonly Action<ILogger, Exception?> _userProfileNotInitialized =
            LoggerMessage.Define(LogLevel.Debug, new EventId(0, "UserProfileNotInitialized"), "User profile not initialized, returning");

        private static readonly Action<ILogger, Exception?> _userProfileDuringInitialRestore =
            LoggerMessage.Define(LogLevel.Debug, new EventId(0, "UserProfileDuringInitialRestore"), "User profile not initialized and data already cached - returning");

        private static readonly Action<ILogger, Exception?> _fetching =
            LoggerMessage.Define(LogLevel.Debug, new EventId(0, "Fetching"), "Fetching remote changes");

        private static readonly Action<ILogger, Exception?> _insertingFetchedChangesToCache =
            LoggerMessage.Define(LogLevel.Debug, new EventId(0, "InsertingFetchedChangesToCache"), "Remote changes fetch finished, setting cache");

        private static readonly Action<ILogger, Exception?> _fetchedChangesInsertedToCache =
            LoggerMessage.Define(LogLevel.Debug, new EventId(0, "FetchedChangesInsertedToCache"), "Remote changes cache set");

        private static readonly Action<ILogger, Exception?> _fetchChangesFailed =
            LoggerMessage.Define(LogLevel.Debug, new EventId(0, "FetchChangesFailed"), "Remote changes fetch failed");

        private static readonly Action<ILogger, Exception?> _errorFetchingChanges =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "ErrorFetchingChanges"), "Error fetching remote changes");

        private static readonly Action<ILogger, int, Exception?> _waitFinished =
            LoggerMessage.Define<int>(LogLevel.Trace, new EventId(0, "WaitFinished"), "Wait finished with result: {waitResult}");
    }
}
