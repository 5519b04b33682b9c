/*
 * Runs one synchronization iteration for the profile's user through a fixed sequence of phases.
 * Pending local commands run first, then local changes are pushed. A pending push broadcasts
 * effects and returns early. Otherwise remote changes are fetched, but only after a complete push.
 * A push conflict resolver then decides whether the local changes were reverted. The fetched
 * changes are merged when the push succeeded or its changes were reverted, and the fetch also
 * succeeded. Pending commands then run again, and effects are broadcast. Every phase runs through
 * Execute, which times it and turns a thrown exception into an error result, so one failing phase
 * never aborts the iteration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Domain.Users;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Infrastructure.Synchronization.ConflictsResolution;
using TaskManager.Infrastructure.Synchronization.Effects;
using TaskManager.Infrastructure.Synchronization.Phases;
using TaskManager.Infrastructure.Synchronization.Phases.DeleteUnobtainableStreams;
using TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.MergeRemoteChanges;
using TaskManager.Infrastructure.Synchronization.Phases.PushChanges;

namespace TaskManager.Infrastructure.Synchronization
{
    public class StateSynchronizationService : ISynchronizeState
    {
        private readonly UserProfile _userProfile;
        private readonly ILogger _logger;
        private readonly ILogger _performanceLogger;
        private readonly IPushChangesPhase _pushChangesPhase;
        private readonly IExecutePendingCommandsPhase _executePendingCommandsPhase;
        private readonly IFetchRemoteChangesPhase _fetchRemoteChangesPhasePhase;
        private readonly IMergeRemoteChangesPhase _mergeRemoteChangesPhase;
        private readonly IDeleteUnobtainableStreamsPhase _deleteUnobtainableStreamsPhase;
        private readonly ISynchronizationEffectsRegistry _synchronizationEffects;
        private readonly IUserSynchronizationStatisticsProvider _userSynchronizationStatistics;
        private readonly IResolvePushConflictPolicy _pushConflictResolver;
        private readonly IObserveSynchronizationProcess _synchronizationProcessObserver;

        /// <summary>
        /// An immutable outcome shared through the four static instances, so callers compare State
        /// and the flag rather than identity.
        /// </summary>
        private class SynchronizationResult : ISynchronizationResult
        {
            public static readonly SynchronizationResult Pending = new(SynchronizationState.Pending);
            public static readonly SynchronizationResult Completed = new(SynchronizationState.Completed);
            public static readonly SynchronizationResult Incomplete = new(SynchronizationState.Incomplete);
            /// <summary>
            /// Reports Completed, and also that this iteration marked the user profile as
            /// initialized.
            /// </summary>
            public static readonly SynchronizationResult UserInitialized = new(SynchronizationState.Completed, true);

            public SynchronizationState State { get; }
            public bool UserHasBeenInitialized { get; }

            private SynchronizationResult(SynchronizationState state, bool userHasBeenInitialized = false)
            {
                State = state;
                UserHasBeenInitialized = userHasBeenInitialized;
            }
        }
        
        public StateSynchronizationService(
            ICreateSynchronizationIterationLogger loggerFactory,
            UserProfile userProfile,
            IPushChangesPhase pushChangesPhase,
            IExecutePendingCommandsPhase executePendingCommandsPhase,
            IFetchRemoteChangesPhase fetchRemoteChangesPhasePhase,
            IMergeRemoteChangesPhase mergeRemoteChangesPhase,
            IDeleteUnobtainableStreamsPhase deleteUnobtainableStreamsPhase,
            ISynchronizationEffectsRegistry synchronizationEffects,
            IUserSynchronizationStatisticsProvider userSynchronizationStatistics,
            IResolvePushConflictPolicy pushConflictResolver,
            IObserveSynchronizationProcess synchronizationProcessObserver)
        {
            _userProfile = userProfile;
            _pushChangesPhase = pushChangesPhase;
            _executePendingCommandsPhase = executePendingCommandsPhase;
            _mergeRemoteChangesPhase = mergeRemoteChangesPhase;
            _deleteUnobtainableStreamsPhase = deleteUnobtainableStreamsPhase;
            _synchronizationEffects = synchronizationEffects;
            _userSynchronizationStatistics = userSynchronizationStatistics;
            _pushConflictResolver = pushConflictResolver;
            _synchronizationProcessObserver = synchronizationProcessObserver;
            _fetchRemoteChangesPhasePhase = fetchRemoteChangesPhasePhase;
            
            _logger = loggerFactory.Create();
            _performanceLogger = loggerFactory.CreatePerformanceLogger();
        }

        /// <summary>
        /// Gives Pending when the push is still pending, and Incomplete when the push did not
        /// complete. It gives UserInitialized when a successful merge marked a new profile as
        /// initialized, and Completed otherwise. Broadcasting effects happens on every path,
        /// including the early pending return.
        /// </summary>
        public ISynchronizationResult PerformSynchronization(StateSynchronizationContext context)
        {
            // The tracing activity is tagged with the user id and spans the whole iteration.
            using var activity = StateSynchronizationEventsSource.Instance.Observe("userId", _userProfile.UserId);

            var userHasBeenInitialized = false;
            
            Log.SynchronizationIterationStarted(_logger);
            
            // Cancellation is checked only here. The push step below runs even when cancellation
            // was already requested, and it receives the context so it can observe the token
            // itself.
            if (!context.IsCancellationRequested)
            {
                Execute(() => _executePendingCommandsPhase.Execute(context), "execute-pending-commands");
                
                Log.PendingCommandsExecuted(_logger);
            }
            
            var pushLocalChangesResult = Execute(() => _pushChangesPhase.Execute(context), "commit-local-changes");

            // The null-conditional access means a null result or null Data counts as not pending.
            // A pending push skips fetch, conflict resolution and merge, but queued effects are
            // still broadcast before returning.
            if (pushLocalChangesResult?.Data?.IsPending == true)
            {
                _synchronizationEffects.BroadcastEffects();

                Log.MaterializedViewsChangesBroadcast(_logger);
                
                return SynchronizationResult.Pending;
            }

            if (pushLocalChangesResult.IsSuccessful)
            {
                Log.LocalChangesPushed(_logger);
            }
            
            PhaseResult<StreamTypesRemoteChanges> fetchChangesResult;
            
            // Fetching after an incomplete push is skipped, and a cancelled fetch result stands in
            // so the resolver and merge check still get a value.
            if (pushLocalChangesResult.IsComplete)
            {
                fetchChangesResult = Execute(() => _fetchRemoteChangesPhasePhase.Execute(context), "fetch-remote-changes");
                
                Log.RemoteChangesFetched(_logger);
            }
            else
            {
                Log.PushIncomplete(_logger);
                
                fetchChangesResult = PhaseResult.Cancelled<StreamTypesRemoteChanges>();
            }
            
            // Runs on every non-pending path. Its boolean, whether local changes were reverted,
            // can enable a merge even when the push was not successful.
            var changesReverted = _pushConflictResolver.Resolve(pushLocalChangesResult, fetchChangesResult, context);

            // For example, a failed push with reverted changes and a successful fetch still
            // merges. A successful push with a failed fetch does not merge.
            if (RemoteChangesCanBeMerged(pushLocalChangesResult, changesReverted, fetchChangesResult))
            {
                var mergeRemoteChangesResult = Execute(() => _mergeRemoteChangesPhase.Execute(fetchChangesResult.Data, context), "merge-remote-changes");
                
                if (mergeRemoteChangesResult.IsSuccessful)
                {
                    // The merge date is recorded only after a successful merge, in UTC.
                    _userSynchronizationStatistics.UpdateMergeDate(DateTime.UtcNow);
                    
                    Log.RemoteChangesMerged(_logger);
                    
                    var remoteStreamsHeads = mergeRemoteChangesResult.Data;
                    
                    // Uses the stream heads returned by the merge. This step runs only after a
                    // successful merge.
                    Execute(() => _deleteUnobtainableStreamsPhase.Execute(remoteStreamsHeads, context), "delete-unobtainable-streams");
                    
                    Log.UnobtainableStreamsDeleted(_logger);

                    // The first successful merge marks the profile initialized. The local flag
                    // lets this iteration report UserInitialized exactly once.
                    if (!_userProfile.IsInitialized)
                    {
                        userHasBeenInitialized = true;
                        _userProfile.MarkAsInitialized();
                    }
                    
                    _synchronizationProcessObserver.Resumed();
                }
                
                // Pending commands run again whenever a merge was attempted, even a failed one, so
                // commands can act on the merged state.
                Execute(() => _executePendingCommandsPhase.Execute(context), "execute-pending-commands");
                
                Log.PendingCommandsExecuted(_logger);
            }
            
            _synchronizationEffects.BroadcastEffects();
            
            Log.MaterializedViewsChangesBroadcast(_logger);
                
            // Checked after broadcasting, so an incomplete push still publishes effects but never
            // reports Completed or UserInitialized.
            if (!pushLocalChangesResult.IsComplete)
            {
                return SynchronizationResult.Incomplete;
            }

            return userHasBeenInitialized ? SynchronizationResult.UserInitialized : SynchronizationResult.Completed;
        }

        /// <summary>
        /// Uses a non-short-circuit OR on two booleans. Either a successful push or reverted
        /// changes is enough, and the fetch must always have succeeded. The decision is logged with
        /// its inputs before it is returned.
        /// </summary>
        private bool RemoteChangesCanBeMerged(PhaseResult<IPushChangesData> pushLocalChangesResult, bool changesReverted, PhaseResult<StreamTypesRemoteChanges> fetchChangesResult)
        {
            var canRemoteChangesBeMerged = (pushLocalChangesResult.IsSuccessful | changesReverted) && fetchChangesResult.IsSuccessful;
            
            Log.CanRemoteChangesBeMerged(_logger, canRemoteChangesBeMerged, pushLocalChangesResult, changesReverted, fetchChangesResult);
            
            return canRemoteChangesBeMerged;
        }

        /// <summary>
        /// Wraps a phase without a payload. It starts a named activity, returns the phase's result,
        /// and converts any thrown exception into PhaseResult.Error after logging it as critical.
        /// </summary>
        private PhaseResult Execute(Func<PhaseResult> phaseAction, string phaseName)
        {
            var timer = new Stopwatch();
            timer.Start();

            try
            {
                using var activity = ActivityScope.Start(phaseName);
                return phaseAction();
            }
            catch (Exception exception)
            {
                _logger.LogCritical(exception, "Unhandled exception in synchronization step: " + exception.Message);
                return PhaseResult.Error();
            }
            finally
            {
                // Runs whether the phase returned or threw, so the duration is logged for failed
                // phases too.
                timer.Stop();
                
                LogExecutionTime(phaseName, timer.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Same as the non-generic Execute, but it keeps the phase's typed payload and returns
        /// PhaseResult.Error&lt;T&gt;() on an exception.
        /// </summary>
        private PhaseResult<T> Execute<T>(Func<PhaseResult<T>> phaseAction, string phaseName)
        {
            var timer = new Stopwatch();
            timer.Start();

            try
            {
                using var activity = ActivityScope.Start(phaseName);
                return phaseAction();
            }
            catch (Exception exception)
            {
                _logger.LogCritical(exception, "Unhandled exception in synchronization step: " + exception.Message);
                return PhaseResult.Error<T>();
            }
            finally
            {
                timer.Stop();
                
                LogExecutionTime(phaseName, timer.ElapsedMilliseconds);
            }
        }

        private void LogExecutionTime(string stepName, long executionTime)
        {
            // Uses one structured template whose single argument is a dictionary of the step name
            // and elapsed milliseconds, written to the separate performance logger.
            _performanceLogger.LogTrace("{synchronizationMetrics}", new Dictionary<string,object>
            {
                ["step"] = stepName,
                ["time"] = executionTime
            });
        }

        /// <summary>
        /// LoggerMessage.Define builds each message delegate once and caches it in a static field,
        /// which avoids parsing the template on every call. Each wrapper passes a null exception.
        /// </summary>
        private static class Log
        {
            private static readonly Action<ILogger, Exception> _synchronizationIterationStartedMessage = LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(SynchronizationIterationStarted)), "Performing synchronization");
            private static readonly Action<ILogger, Exception> _pendingCommandsExecutedMessage = LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(PendingCommandsExecuted)), "Pending commands executed");
            private static readonly Action<ILogger, Exception> _localChangesPushedMessage = LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(LocalChangesPushed)), "Local changes pushed");
            private static readonly Action<ILogger, Exception> _remoteChangesFetchedMessage = LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(RemoteChangesFetched)), "Remote changes fetched");
            private static readonly Action<ILogger, Exception> _pushIncompleteMessage = LoggerMessage.Define(LogLevel.Debug, new EventId(0, nameof(PushIncomplete)), "Push changes finished with incomplete state");
            /// <summary>
            /// Shared by both merge-possibility messages, so the IsEnabled check in
            /// CanRemoteChangesBeMerged matches the level they log at.
            /// </summary>
            private static readonly LogLevel RemoteChangesMergePossibilityLevel = LogLevel.Debug;
            private static readonly Action<ILogger, Exception> _remoteChangesCanBeMergedMessage = LoggerMessage.Define(RemoteChangesMergePossibilityLevel, new EventId(0, nameof(CanRemoteChangesBeMerged)), "Remote changes can be merged");
            private static readonly Action<ILogger, bool, bool, bool, Exception> _remoteChangesCannotBeMergedMessage = LoggerMessage.Define<bool, bool, bool>(RemoteChangesMergePossibilityLevel, new EventId(0, nameof(CanRemoteChangesBeMerged)), "Remote changes can be merged, pushCompleted: {pushCompleted}, changesReverted: {changesReverted}, hasRemoteChanges: {hasRemoteChanges}");
            private static readonly Action<ILogger, Exception> _remoteChangesBeMergedMessage = LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(RemoteChangesMerged)), "Remote changes merged");
            private static readonly Action<ILogger, Exception> _unobtainableStreamsDeletedMessage = LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(UnobtainableStreamsDeleted)), "Unobtainable local streams deleted");
            private static readonly Action<ILogger, Exception> _materializedViewsChangesBroadcastMessage = LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(MaterializedViewsChangesBroadcast)), "Materialized views changes broadcast");

            public static void SynchronizationIterationStarted(ILogger logger)
            {
                _synchronizationIterationStartedMessage(logger, null);
            }

            public static void PendingCommandsExecuted(ILogger logger)
            {
                _pendingCommandsExecutedMessage(logger, null);
            }

            public static void LocalChangesPushed(ILogger logger)
            {
                _localChangesPushedMessage(logger, null);
            }

            public static void RemoteChangesFetched(ILogger logger)
            {
                _remoteChangesFetchedMessage(logger, null);
            }

            public static void PushIncomplete(ILogger logger)
            {
                _pushIncompleteMessage(logger, null);
            }
            
            public static void CanRemoteChangesBeMerged(ILogger logger, bool canChangesBeMerged, PhaseResult<IPushChangesData> pushLocalChangesResult, in bool changesReverted, PhaseResult<StreamTypesRemoteChanges> fetchChangesResult)
            {
                // Skips reading the result properties when Debug logging is off. When a merge is
                // refused, the three deciding booleans are logged.
                if (logger.IsEnabled(RemoteChangesMergePossibilityLevel))
                {
                    if (canChangesBeMerged)
                    {
                        _remoteChangesCanBeMergedMessage(logger, null);
                    }
                    else
                    {
                        _remoteChangesCannotBeMergedMessage(logger, pushLocalChangesResult.IsSuccessful, changesReverted, fetchChangesResult.IsSuccessful, null);
                    }
                }
            }

            public static void RemoteChangesMerged(ILogger logger)
            {
                _remoteChangesBeMergedMessage(logger, null);
            }

            public static void UnobtainableStreamsDeleted(ILogger logger)
            {
                _unobtainableStreamsDeletedMessage(logger, null);
            }

            public static void MaterializedViewsChangesBroadcast(ILogger logger)
            {
                _materializedViewsChangesBroadcastMessage(logger, null);
            }
        }
    }
}
