/*
 * Pushes locally queued command batches to the remote event streams for the current user and
 * reports the outcome as a phase result. Execute first requires a profile with credentials and
 * synchronization enabled, then repeatedly peeks the uncommitted-commands queue. A batch whose
 * commands produced events goes through the push service; a batch without events is dequeued
 * directly. Each completed batch contributes its command ids to the result. The loop stops on an
 * empty queue, cancellation, a pending or unsuccessful push, an exception, or once more than a
 * second has passed with work left. PushChangesData records what succeeded or failed, and Log
 * holds the logging helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Linq;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.Performance.EventCounters;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Store;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.Views.Snapshots;

namespace TaskManager.Infrastructure.Synchronization.Phases.PushChanges
{
    /// <summary>
    /// Instance times each Execute call, keyed by the user's id.
    /// </summary>
    [EventSource(Name = SOURCE_NAME)]
    public class PushLocalChangesEventsSource : ExecutionTimeObserverEventsSource<Id<User>>
    {
        public const string SOURCE_NAME = "ping-synchronization-push";
        public static readonly PushLocalChangesEventsSource Instance = new PushLocalChangesEventsSource();
    }

    public class PushChangesPhase : IPushChangesPhase
    {
        private readonly ILogger _logger;
        private readonly IUncommittedCommandsQueue _uncommittedCommandsQueue;
        private readonly ICreateCommandToRemoteStreamPushService _pushCommandServiceFactory;
        private readonly UserProfile _profile;
        /// <summary>
        /// Called once for each batch that was pushed remotely, with the context's correlation
        /// token and that batch.
        /// </summary>
        private readonly ScopedMaterializedViewsSnapshotsService _materializedViewsSnapshots;
        /// <summary>
        /// Produces this user's conflicted-push counter; it is reset after every successful remote
        /// push, but not after batches that produced no events.
        /// </summary>
        private readonly ICreateConflictedPushOperationsCounter _conflictedPushOperationsCounterFactory;

        public PushChangesPhase(ICreatePushChangesPhaseLogger loggerFactory,
                                IUncommittedCommandsQueue uncommittedCommandsQueue,
                                ICreateCommandToRemoteStreamPushService pushCommandServiceFactory,
                                UserProfile profile,
                                ScopedMaterializedViewsSnapshotsService materializedViewsSnapshots,
                                ICreateConflictedPushOperationsCounter conflictedPushOperationsCounterFactory)
        {
            _logger = loggerFactory.Create();
            _uncommittedCommandsQueue = uncommittedCommandsQueue;
            _pushCommandServiceFactory = pushCommandServiceFactory;
            _profile = profile;
            _materializedViewsSnapshots = materializedViewsSnapshots;
            _conflictedPushOperationsCounterFactory = conflictedPushOperationsCounterFactory;
        }

        /// <summary>
        /// Returns Success when the queue is drained and Incomplete for a pending push or the time
        /// limit. Cancellation yields Cancelled, and an exception yields Error naming the current
        /// batch's ids. Missing credentials, disabled synchronization, or a push result other than
        /// Pushed or Pending yield Failed. Each result carries the ids pushed before it stopped,
        /// except Pending and the two early Failed returns.
        /// </summary>
        public PhaseResult<IPushChangesData> Execute(StateSynchronizationContext context)
        {
            // The observation spans the whole method, including the early returns.
            using (PushLocalChangesEventsSource.Instance.Observe("userId", _profile.UserId))
            {
                if (_profile?.HasCredentials != true)
                {
                    Log.UserLoggedOut(_logger);
                    return Failed();
                }

                if (_profile?.HasSynchronizationEnabled != true)
                {
                    Log.SynchronizationDisabled(_logger, _profile?.UserId);
                    return Failed();
                }

                Log.PushLocalChangesStarted(_logger);

                // Ids of every command in every batch completed in this call, in completion order;
                // their positions become execution indexes in the result.
                var succeededCommandsIds = new List<long>();

                CommandsBatch batch;
                // One push service serves every batch of this call.
                var pushService = _pushCommandServiceFactory.CreateForUser(_profile);

                // The stopwatch starts before the first peek, so the one-second limit counts total
                // loop time rather than time per batch.
                using (var executionTime = new StopwatchDisposable())
                {
                    executionTime.Start();
                    // Peek leaves the batch queued; it is removed only after a successful push or
                    // when it produced no events. A batch that fails, stays pending or throws is
                    // therefore still queued for the next run. A null peek ends the loop with
                    // Success.
                    while ((batch = _uncommittedCommandsQueue.Peek()) != null)
                    {
                        using (ActivityScope.Start("commit-local-changes"))
                        {
                            try
                            {
                                // Only batches in which at least one command produced an event
                                // need the remote push.
                                var hasAnyEventProduced = batch.Commands.Any(x => x.ProducedEvents.Any());

                                Log.PushingCommandChanges(_logger, batch);

                                if (hasAnyEventProduced)
                                {
                                    // Result blocks until the asynchronous push completes and
                                    // rethrows its failure wrapped in an AggregateException, which
                                    // is why the catch unwraps aggregates.
                                    PushResult result = pushService.Push(batch, context).Result;

                                    switch (result)
                                    {
                                        // After a push the steps run in order: remove the batch,
                                        // clear the user's conflict counter, record the ids, then
                                        // snapshot the materialized views for the batch.
                                        case PushResult.Pushed:
                                            Log.CommandChangesPushed(_logger);

                                            _uncommittedCommandsQueue.Dequeue(batch);

                                            _conflictedPushOperationsCounterFactory.Create(_profile.UserId).Reset();

                                            Log.CommandDequeued(_logger);

                                            succeededCommandsIds.AddRange(batch.Commands.Select(x => x.CommandId));

                                            _materializedViewsSnapshots.TakeMaterializedViewsSnapshots(context.CorrelationToken, batch);

                                            Log.MaterializedViewsSnapshotTaken(_logger);

                                            // Cancellation seen after a completed push returns
                                            // Success, not Cancelled, with the ids gathered so
                                            // far.
                                            if (context.IsCancellationRequested)
                                            {
                                                Log.PushLocalChangeSucceeded(_logger);
                                                return Success(succeededCommandsIds);
                                            }

                                            // Example: if 1,200 ms have passed and another batch
                                            // is waiting, the phase returns Incomplete with the
                                            // ids so far. If the queue is now empty, the loop ends
                                            // on the next peek and Success is returned instead.
                                            if (executionTime.ElapsedMilliseconds > 1000 && _uncommittedCommandsQueue.Peek() != null)
                                            {
                                                Log.TimeLimitReached(_logger, succeededCommandsIds);
                                                return TimeLimitReached(succeededCommandsIds);
                                            }

                                            break;

                                        // The result is Incomplete with IsPending set and no ids,
                                        // even if earlier batches in this call were pushed.
                                        case PushResult.Pending:
                                            Log.PushOperationInPendingState(_logger);
                                            return Pending();

                                        // The phase ends as Failed, keeping the ids pushed before
                                        // this batch.
                                        default:
                                            Log.CannotPushCommandChanges(_logger, batch);
                                            return Failed(succeededCommandsIds);
                                    }

                                    if (context.IsCancellationRequested)
                                    {
                                        return Cancelled(succeededCommandsIds);
                                    }

                                    // Skips the no-event handling below and goes back to peek the
                                    // next batch.
                                    continue;
                                }

                                // A batch with no events is removed without a remote push, counter
                                // reset or snapshot, but its command ids still count as succeeded.
                                Log.CommandChangesPushed(_logger);
                                _uncommittedCommandsQueue.Dequeue(batch);
                                Log.CommandDequeued(_logger);

                                succeededCommandsIds.AddRange(batch.Commands.Select(x => x.CommandId));

                                // On this path the time limit is checked before cancellation, and
                                // cancellation yields Cancelled rather than Success.
                                if (executionTime.ElapsedMilliseconds > 1000 && _uncommittedCommandsQueue.Peek() != null)
                                {
                                    Log.TimeLimitReached(_logger, succeededCommandsIds);
                                    return TimeLimitReached(succeededCommandsIds);
                                }

                                if (context.IsCancellationRequested)
                                {
                                    return Cancelled(succeededCommandsIds);
                                }
                            }
                            catch (Exception exc)
                            {
                                // A remote version change is reported as Error with
                                // VersionChangedExceptionOccured set. Any other exception is
                                // logged at Error level and reported as an unknown error. In both
                                // cases the failed ids are those of the batch being processed.
                                if (TryGetVersionChangedException(exc, out EventsStreamsVersionChanged versionChanged))
                                {
                                    Log.RemoteVersionChanged(_logger, batch, versionChanged);
                                    return ErrorVersionChanged(succeededCommandsIds, batch);
                                }

                                Log.PushCommandFailed(_logger, batch, exc);

                                return Error(succeededCommandsIds, batch);
                            }
                        }
                    }
                }

                Log.PushLocalChangeSucceeded(_logger);

                return Success(succeededCommandsIds);
            }
        }

        /// <summary>
        /// Incomplete with IsPending set and an empty succeeded list.
        /// </summary>
        private PhaseResult<IPushChangesData> Pending()
        {
            return new PhaseResult<IPushChangesData>(PhaseExecutionStatus.Incomplete, new PushChangesData().WithPendingState());
        }

        private PhaseResult<IPushChangesData> Success(List<long> succeededCommandsIds)
        {
            return new PhaseResult<IPushChangesData>(PhaseExecutionStatus.Success, new PushChangesData().WithSucceededCommandsIds(succeededCommandsIds));
        }

        /// <summary>
        /// Same data as Success but with status Incomplete, so the caller knows queued work
        /// remains.
        /// </summary>
        private PhaseResult<IPushChangesData> TimeLimitReached(List<long> succeededCommandsIds)
        {
            return new PhaseResult<IPushChangesData>(PhaseExecutionStatus.Incomplete, new PushChangesData().WithSucceededCommandsIds(succeededCommandsIds));
        }

        /// <summary>
        /// Marks every command of the current batch as failed with reason VersionChanged, next to
        /// the ids already pushed.
        /// </summary>
        private PhaseResult<IPushChangesData> ErrorVersionChanged(List<long> succeededCommandsIds, CommandsBatch batch)
        {
            List<long> failedToPushCommandIds = batch.Commands.Select(x => x.CommandId).ToList();

            var data = new PushChangesData()
                      .WithSucceededCommandsIds(succeededCommandsIds)
                      .WithVersionChangedOnCommands(failedToPushCommandIds);

            return new PhaseResult<IPushChangesData>(PhaseExecutionStatus.Error, data);
        }

        /// <summary>
        /// Like ErrorVersionChanged, but with reason OtherError and without setting
        /// VersionChangedExceptionOccured.
        /// </summary>
        private PhaseResult<IPushChangesData> Error(List<long> succeededCommandsIds, CommandsBatch batch)
        {
            List<long> failedToPushCommandIds = batch.Commands.Select(x => x.CommandId).ToList();

            var data = new PushChangesData()
                      .WithSucceededCommandsIds(succeededCommandsIds)
                      .WithUnknownErrorOnCommand(failedToPushCommandIds);

            return new PhaseResult<IPushChangesData>(PhaseExecutionStatus.Error, data);
        }

        private PhaseResult<IPushChangesData> Cancelled(List<long> succeededCommandsIds)
        {
            return new PhaseResult<IPushChangesData>(PhaseExecutionStatus.Cancelled, new PushChangesData().WithSucceededCommandsIds(succeededCommandsIds));
        }

        /// <summary>
        /// Without a list, as in the credential and synchronization checks, the data is empty; with
        /// one it carries the ids pushed before the failure.
        /// </summary>
        private PhaseResult<IPushChangesData> Failed(List<long> succeededCommandsIds = null)
        {
            return new PhaseResult<IPushChangesData>(PhaseExecutionStatus.Failed,
                                                     succeededCommandsIds == null
                                                         ? PushChangesData.Empty()
                                                         : new PushChangesData().WithSucceededCommandsIds(succeededCommandsIds));
        }

        /// <summary>
        /// Checks the exception itself, then the first inner exception of an AggregateException,
        /// recursing when that inner exception is itself an aggregate. Example:
        /// AggregateException(AggregateException(EventsStreamsVersionChanged)) is found on the
        /// second level. Only InnerException is examined, not every entry of InnerExceptions.
        /// </summary>
        private bool TryGetVersionChangedException(Exception exc, out EventsStreamsVersionChanged eventStreamVersionChanged)
        {
            var versionChangedExcetion = exc as EventStreamVersionChanged;

            if (versionChangedExcetion != null)
            {
                eventStreamVersionChanged = versionChangedExcetion;
                return true;
            }

            var aggregateExc = exc as AggregateException;

            if (aggregateExc != null)
            {
                if (aggregateExc.InnerException is EventsStreamsVersionChanged eventStreamsVersionChanged)
                {
                    eventStreamVersionChanged = eventStreamsVersionChanged;
                    return true;
                }

                if (aggregateExc.InnerException is AggregateException innerException)
                {
                    return TryGetVersionChangedException(innerException, out eventStreamVersionChanged);
                }
            }

            eventStreamVersionChanged = null;
            return false;
        }

        /// <summary>
        /// Mutable result built by chaining the With calls; each sets properties and returns the
        /// same instance.
        /// </summary>
        private class PushChangesData : IPushChangesData
        {
            public IEnumerable<ICommandInfo> SucceededCommandsIds { get; private set; }
            public IFailedCommandInfo FailedCommand { get; private set; }
            public ICommandInfo LastSucceededCommand { get; private set; }
            public bool VersionChangedExceptionOccured { get; private set; }
            public bool IsPending { get; private set; }

            public PushChangesData()
            {
                // Starts with an empty sequence so SucceededCommandsIds is never null, even for
                // Pending and early failures.
                SucceededCommandsIds = Enumerable.Empty<ICommandInfo>();
            }

            public static PushChangesData Empty()
            {
                return new PushChangesData();
            }

            /// <summary>
            /// Pairs each id with its list position. Ids [42, 7] give (42, 0) and (7, 1), and
            /// LastSucceededCommand becomes (7, 1). An empty list leaves LastSucceededCommand null,
            /// and a null list gives an empty sequence. The Select is lazy, so the sequence reads
            /// the list whenever it is enumerated; Execute adds nothing after passing the list out.
            /// </summary>
            protected internal PushChangesData WithSucceededCommandsIds(List<long> succeededCommandsIds)
            {
                IEnumerable<ICommandInfo> commandsInfo = succeededCommandsIds?.Select((commandId, index) => new CommandInfo(commandId, index));

                SucceededCommandsIds = commandsInfo ?? Enumerable.Empty<ICommandInfo>();
                LastSucceededCommand = SucceededCommandsIds.LastOrDefault();

                return this;
            }

            protected internal PushChangesData WithUnknownErrorOnCommand(IEnumerable<long> failedCommandsIds)
            {
                FailedCommand = new FailedCommandInfo(failedCommandsIds, CommandFailReason.OtherError);

                return this;
            }

            protected internal PushChangesData WithVersionChangedOnCommands(IEnumerable<long> failedCommandsIds)
            {
                FailedCommand = new FailedCommandInfo(failedCommandsIds, CommandFailReason.VersionChanged);
                VersionChangedExceptionOccured = true;

                return this;
            }

            /// <summary>
            /// Returns the interface type, so in a chain it can only come last.
            /// </summary>
            public IPushChangesData WithPendingState()
            {
                IsPending = true;

                return this;
            }

            private class FailedCommandInfo : IFailedCommandInfo
            {
                public IEnumerable<long> CommandsIds { get; }
                public CommandFailReason FailReason { get; }

                public FailedCommandInfo(IEnumerable<long> commandsIds, CommandFailReason failReason)
                {
                    CommandsIds = commandsIds;
                    FailReason = failReason;
                }
            }

            private class CommandInfo : ICommandInfo
            {
                public long CommandId { get; }
                public int ExecutionIndex { get; }

                public CommandInfo(long commandId, int executionIndex)
                {
                    CommandId = commandId;
                    ExecutionIndex = executionIndex;
                }
            }
        }

        /// <summary>
        /// The message delegates are created once by LoggerMessage.Define. Methods that build id
        /// strings or counts check IsEnabled first, so that work is skipped when the level is off.
        /// Every EventId uses number 0 and the helper's name.
        /// </summary>
        private static class Log
        {
            public static void UserLoggedOut(ILogger logger)
            {
                _userLoggedOutMessage(logger, null);
            }

            public static void PushLocalChangesStarted(ILogger logger)
            {
                _pushCommandsStartedMessage(logger, null);
            }

            public static void PushingCommandChanges(ILogger logger, CommandsBatch batch)
            {
                if (logger.IsEnabled(_pushingCommandChangesLoggingLevel))
                {
                    // Example: two commands producing 3 and 2 events log eventsCount 5 and the ids
                    // "42, 7".
                    int eventsCount = batch.Commands.SelectMany(x => x.ProducedEvents).Count();
                    string commandsIds = string.Join(", ", batch.Commands.Select(x => x.CommandId));

                    _pushingCommandChangesMessage(logger, eventsCount, commandsIds, batch.Id, null);
                }
            }

            public static void CommandChangesPushed(ILogger logger)
            {
                _commandChangesPushedMessage(logger, null);
            }

            public static void CommandDequeued(ILogger logger)
            {
                _commandDequeuedMessage(logger, null);
            }

            public static void MaterializedViewsSnapshotTaken(ILogger logger)
            {
                _materializedViewsSnapshotTakenMessage(logger, null);
            }

            public static void TimeLimitReached(ILogger logger, IEnumerable<long> succeededCommandsIds)
            {
                if (logger.IsEnabled(_timeLimitReachedLoggingLevel))
                {
                    // Logs the number of succeeded ids, or zero when the list is null.
                    _timeLimitReachedMessage(logger, succeededCommandsIds?.Count() ?? 0, null);
                }
            }

            public static void CannotPushCommandChanges(ILogger logger, CommandsBatch batch)
            {
                if (logger.IsEnabled(_pushCommandFailedLoggingLevel))
                {
                    string commandsIds = string.Join(",", batch.Commands.Select(x => x.CommandId));

                    _cannotPushCommandChangesMessage(logger, commandsIds, batch.Id, null);
                }
            }

            public static void RemoteVersionChanged(ILogger logger, CommandsBatch batch, EventsStreamsVersionChanged versionChanged)
            {
                if (logger.IsEnabled(_remoteVersionChangedLoggingLevel))
                {
                    string commandsIds = string.Join(",", batch.Commands.Select(x => x.CommandId));

                    _remoteVersionChangedMessage(logger, commandsIds, batch.Id, versionChanged.Message, null);
                }
            }

            /// <summary>
            /// There is no IsEnabled check here, so the id string is built on every call; the
            /// exception is attached to the Error entry.
            /// </summary>
            public static void PushCommandFailed(ILogger logger, CommandsBatch batch, Exception exception)
            {
                string commandsIds = string.Join(",", batch.Commands.Select(x => x.CommandId));

                _pushCommandFailedMessage(logger, commandsIds, batch.Id, exception);
            }

            public static void PushLocalChangeSucceeded(ILogger logger)
            {
                _pushLocalChangeSucceededMessage(logger, null);
            }

            public static void SynchronizationDisabled(Microsoft.Extensions.Logging.ILogger logger,
                                                       Id<User>? userId)
            {
                // A null user id is logged as Id<User>.Unknown.
                _synchronizationDisabledMessage(logger, userId ?? Id<User>.Unknown, null);
            }

            public static void PushOperationInPendingState(ILogger logger)
            {
                if (logger.IsEnabled(_pushOperationInPendingStateLoggingLevel))
                {
                    _pushOperationInPendingStateMessage(logger, null);
                }
            }

            private static readonly Action<ILogger, Exception> _userLoggedOutMessage =
                LoggerMessage.Define(LogLevel.Debug,
                                     new EventId(0, nameof(UserLoggedOut)),
                                     "User logged out, returning");

            private static readonly Action<ILogger, Exception> _pushCommandsStartedMessage =
                LoggerMessage.Define(LogLevel.Trace,
                                     new EventId(0, nameof(PushLocalChangesStarted)),
                                     "Push local changes started");

            /// <summary>
            /// Shared by the IsEnabled guard and the message definition, so changing it here keeps
            /// both in step.
            /// </summary>
            private static readonly LogLevel _pushingCommandChangesLoggingLevel = LogLevel.Trace;

            private static readonly Action<ILogger, int, string, string, Exception> _pushingCommandChangesMessage =
                LoggerMessage.Define<int, string, string>(_pushingCommandChangesLoggingLevel,
                                                          new EventId(0, nameof(PushingCommandChanges)),
                                                          "Pushing {eventsCount} events produced by commands [{commandsIds}] in group {commandsBatchId}");

            private static readonly Action<ILogger, Exception> _commandChangesPushedMessage =
                LoggerMessage.Define(LogLevel.Debug,
                                     new EventId(0, nameof(CommandChangesPushed)),
                                     "Command changes pushed");

            private static readonly Action<ILogger, Exception> _commandDequeuedMessage =
                LoggerMessage.Define(LogLevel.Debug,
                                     new EventId(0, nameof(CommandDequeued)),
                                     "Command dequeued");

            private static readonly Action<ILogger, Exception> _materializedViewsSnapshotTakenMessage =
                LoggerMessage.Define(LogLevel.Debug,
                                     new EventId(0, nameof(MaterializedViewsSnapshotTaken)),
                                     "Materialized views snapshot taken");

            private static readonly LogLevel _timeLimitReachedLoggingLevel = LogLevel.Debug;

            private static readonly Action<ILogger, int, Exception> _timeLimitReachedMessage =
                LoggerMessage.Define<int>(_timeLimitReachedLoggingLevel,
                                          new EventId(0, nameof(TimeLimitReached)),
                                          "Time limit for push operation has been reached after pushing changes from {commandsCount} commands");

            private static readonly LogLevel _pushCommandFailedLoggingLevel = LogLevel.Debug;

            private static readonly Action<ILogger, string, string, Exception> _cannotPushCommandChangesMessage =
                LoggerMessage.Define<string, string>(_pushCommandFailedLoggingLevel,
                                                     new EventId(0, nameof(CannotPushCommandChanges)),
                                                     "Cannot push local changes for commands [{commandsIds}] in batch {batchId}");

            private static readonly LogLevel _remoteVersionChangedLoggingLevel = LogLevel.Debug;

            private static readonly Action<ILogger, string, string, string, Exception> _remoteVersionChangedMessage =
                LoggerMessage.Define<string, string, string>(_remoteVersionChangedLoggingLevel,
                                                              new EventId(0, nameof(RemoteVersionChanged)),
                                                              "Error while committing commands [{commandsIds}] in batch {batchId}, {message}");

            private static readonly Action<ILogger, string, string, Exception> _pushCommandFailedMessage =
                LoggerMessage.Define<string, string>(LogLevel.Error,
                                                     new EventId(0, nameof(PushCommandFailed)),
                                                     "Push command failed for commands [{commandId}] in batch {batchId}");

            private static readonly Action<ILogger, Exception> _pushLocalChangeSucceededMessage =
                LoggerMessage.Define(LogLevel.Debug,
                                     new EventId(0, nameof(PushLocalChangeSucceeded)),
                                     "Push local changes succeeded");

            private static readonly Action<ILogger, Id<User>, Exception> _synchronizationDisabledMessage =
                LoggerMessage.Define<Id<User>>(LogLevel.Trace,
                                               new EventId(0, nameof(SynchronizationDisabled)),
                                               "User profile has synchronization turned off (old client version): {userId}");

            private static readonly LogLevel _pushOperationInPendingStateLoggingLevel = LogLevel.Debug;

            private static readonly Action<ILogger, Exception> _pushOperationInPendingStateMessage =
                LoggerMessage.Define(_pushOperationInPendingStateLoggingLevel,
                                     new EventId(0, nameof(PushOperationInPendingState)),
                                     "Push is in pending state");
        }
    }
}
