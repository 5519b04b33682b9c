/*
 * Runs the push of a commands batch on a long-running background task and lets the caller poll for
 * the result by calling Push again with the same batch. The first call for a batch checks
 * cancellation and whether the remote events server is online, starts the task and returns
 * Pending. Later calls with that batch id return Pending until the task completes, then return its
 * result once and clear the task. A call with a different batch id while a task is held throws
 * CommandBackgroundPushServiceBusy. A one-slot semaphore makes each call run alone, so the task
 * and batch-id fields are never changed by two callers at once.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization;

namespace TaskManager.Infrastructure.Commands
{
    /// <summary>
    /// Service responsible for sending commands in separate thread. Assumes there
    /// is only one caller awaiting results, no parallel requests.
    /// </summary>
    public class BackgroundCommandToRemoteStreamBatchPushService :
        IPushCommandToRemoteStream
    {
        /// <summary>
        /// Created with a count of 1 and guards _backgroundTask and _pushingBatchId across awaits.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        /// <summary>
        /// Inner pusher that does the real work; this class only moves its call onto a background
        /// task.
        /// </summary>
        private readonly IPushCommandToRemoteStream _commandPushService;
        private readonly IObserveCommandsQueues<Id<User>> _commandsQueuesObserver;
        private readonly IMonitorRemoteEventsServer _remoteEventsServerObserver;

        /// <summary>
        /// Non-null while a push is in flight or its result has not yet been handed to a poller.
        /// </summary>
        private Task<PushResult> _backgroundTask;
        /// <summary>
        /// Id of the batch that _backgroundTask was started for. It stays set after the result is
        /// taken but is compared only while _backgroundTask is non-null.
        /// </summary>
        private string _pushingBatchId;
        private readonly ILogger _logger;

        public BackgroundCommandToRemoteStreamBatchPushService(ILoggerFactory loggerFactory,
            IPushCommandToRemoteStream commandPushService,
            IObserveCommandsQueues<Id<User>> commandsQueuesObserver,
            IMonitorRemoteEventsServer remoteEventsServerObserver)
        {
            _commandPushService = commandPushService;
            _commandsQueuesObserver = commandsQueuesObserver;
            _remoteEventsServerObserver = remoteEventsServerObserver;
            _logger = loggerFactory.CreateLogger("Synchronization.Phases.Push.BackgroundPushService");
            _semaphore = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Polling overload with no lock timeout; only the context's termination token and the
        /// one-minute limit inside the task can stop the push.
        /// </summary>
        public async Task<PushResult> Push(CommandsBatch batch,
            StateSynchronizationContext context)
        {
            return await Push(batch, 
                Timeout.InfiniteTimeSpan,
                context,
                CancellationToken.None);
        }

        public async Task<PushResult> Push(CommandsBatch batch,
            TimeSpan cesLockTimeout,
            StateSynchronizationContext context,
            CancellationToken cancellationToken)
        {
            Log.AcquiringLock(_logger);
            // If the termination token is cancelled, WaitAsync throws before the try block, so the
            // finally below does not release a lock that was never taken.
            await _semaphore.WaitAsync(context.TerminationToken);
            try
            {
                if (_backgroundTask != null)
                {
                    Log.ExaminingBackgroundTaskState(_logger, _backgroundTask.Id);
                    // Any other batch is refused while a task is held, even a completed one. The
                    // held result stays until its own batch polls for it.
                    if (batch.Id != _pushingBatchId)
                        throw new CommandBackgroundPushServiceBusy(_pushingBatchId);

                    if (!_backgroundTask.IsCompleted)
                    {
                        Log.BackgroundTaskStillWorking(_logger, _backgroundTask.Id);
                        return PushResult.Pending;
                    }

                    try
                    {
                        Log.BackgroundTaskFinished(_logger, _backgroundTask.Id);
                        // Result rethrows a failed push wrapped in AggregateException. The finally
                        // clears the task either way, so one outcome is never reported twice and
                        // the next batch can start.
                        return _backgroundTask.Result;
                    }
                    finally
                    {
                        _backgroundTask = null;
                    }
                }

                // Cancellation is checked only before starting a new push; a running task is not
                // affected by it here.
                if (context.IsCancellationRequested)
                {
                    Log.CancellationRequested(_logger);
                    return PushResult.Cancelled;
                }

                // Any result other than true counts as offline. No task is started and the stored
                // batch id is left unchanged.
                if (await _remoteEventsServerObserver.IsOnline() != true)
                    return PushResult.Offline;

                // Recorded before the task starts so the next poll compares against the batch this
                // task is pushing.
                _pushingBatchId = batch.Id;
                _backgroundTask = Task.Factory.StartNew(() =>
                {
                    // Starts as Failed so the finally block sees Failed when the inner push
                    // throws.
                    PushResult result = PushResult.Failed;

                    try
                    {
                        // The inner push is cancelled after one minute or when the caller's token
                        // fires, whichever comes first.
                        CancellationToken timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1)).Token;
                        var linkedCancel = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout);

                        // Blocking on Result is done inside the long-running task, so the waiting
                        // happens off the caller's thread.
                        result = _commandPushService.Push(batch,
                            cesLockTimeout,
                            context,
                            linkedCancel.Token).Result;
                        return result;
                    }
                    finally
                    {
                        // Queue observers for the user are notified after every outcome except
                        // CesLocked, including failures and exceptions.
                        if(result != PushResult.CesLocked)
                            _commandsQueuesObserver.NotifyChanged(context.UserId);
                    }
                }, TaskCreationOptions.LongRunning);

                Log.BackgroundTaskStarted(_logger, batch.Id, _backgroundTask.Id);
                // The starting call also returns Pending; the caller must call again with the same
                // batch to get the outcome.
                return PushResult.Pending;
            }
            finally
            {
                Log.ReleasingLock(_logger);
                // Release runs only when the count is below 1. SemaphoreSlim(1) has no maximum, so
                // this keeps the count from climbing above one.
                if (_semaphore.CurrentCount < 1)
                    _semaphore.Release();
            }
        }

        /// <summary>
        /// Cached LoggerMessage delegates, one per event. Each wrapper checks IsEnabled for its
        /// level first, so disabled levels skip formatting. All events use id 0 and are told apart
        /// by name.
        /// </summary>
        private static class Log
        {
            private static readonly LogLevel _acquiringLockLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, Exception> _acquiringLockMessage =
                LoggerMessage.Define(
                    _acquiringLockLoggingLevel,
                    new EventId(0, nameof(AcquiringLock)),
                    $"Acquiring lock");

            public static void AcquiringLock(ILogger logger)
            {
                if (!logger.IsEnabled(_acquiringLockLoggingLevel))
                    return;

                _acquiringLockMessage(logger, null);
            }

            private static readonly LogLevel _cancellationRequestedLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, Exception> _cancellationRequestedMessage =
                LoggerMessage.Define(
                    _cancellationRequestedLoggingLevel,
                    new EventId(0, nameof(CancellationRequested)),
                    $"Cancellation requested");

            public static void CancellationRequested(ILogger logger)
            {
                if (!logger.IsEnabled(_cancellationRequestedLoggingLevel))
                    return;

                _cancellationRequestedMessage(logger, null);
            }

            private static readonly LogLevel _examiningBackgroundTaskStateLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, int, Exception> _examiningBackgroundTaskStateMessage =
                LoggerMessage.Define<int>(
                    _examiningBackgroundTaskStateLoggingLevel,
                    new EventId(0, nameof(ExaminingBackgroundTaskState)),
                    "Examining background task {taskId} state");

            public static void ExaminingBackgroundTaskState(ILogger logger,
                                                            int backgroundTaskId)
            {
                if (!logger.IsEnabled(_examiningBackgroundTaskStateLoggingLevel))
                    return;

                _examiningBackgroundTaskStateMessage(logger, backgroundTaskId, null);
            }

            private static readonly LogLevel _backgroundTaskStillWorkingLoggingLevel = LogLevel.Debug;
            private static readonly Action<ILogger, int, Exception> _backgroundTaskStillWorkingMessage =
                LoggerMessage.Define<int>(
                    _backgroundTaskStillWorkingLoggingLevel,
                    new EventId(0, nameof(BackgroundTaskStillWorking)),
                    "Background task {taskId} is still in processing mode");

            public static void BackgroundTaskStillWorking(ILogger logger,
                                                          int backgroundTaskId)
            {
                if (!logger.IsEnabled(_backgroundTaskStillWorkingLoggingLevel))
                    return;

                _backgroundTaskStillWorkingMessage(logger, backgroundTaskId, null);
            }

            private static readonly LogLevel _backgroundTaskFinishedLoggingLevel = LogLevel.Debug;
            private static readonly Action<ILogger, int, Exception> _backgroundTaskFinishedMessage =
                LoggerMessage.Define<int>(
                    _backgroundTaskFinishedLoggingLevel,
                    new EventId(0, nameof(BackgroundTaskFinished)),
                    "Background task {taskId} has finished");

            public static void BackgroundTaskFinished(ILogger logger,
                                                      int backgroundTaskId)
            {
                if (!logger.IsEnabled(_backgroundTaskFinishedLoggingLevel))
                    return;

                _backgroundTaskFinishedMessage(logger, backgroundTaskId, null);
            }

            private static readonly LogLevel _backgroundTaskStartedLoggingLevel = LogLevel.Debug;
            private static readonly Action<ILogger, int, string, Exception> _backgroundTaskStartedMessage =
                LoggerMessage.Define<int, string>(
                    _backgroundTaskStartedLoggingLevel,
                    new EventId(0, nameof(BackgroundTaskStarted)),
                    "Background task with id {taskId} has started for commands batch {batchId}");

            /// <summary>
            /// The parameters come in as batch then task, but the template names taskId first, so
            /// the delegate is called with the task id first.
            /// </summary>
            public static void BackgroundTaskStarted(ILogger logger,
                                                     string batchId,
                                                     int backgroundTaskId)
            {
                if (!logger.IsEnabled(_backgroundTaskStartedLoggingLevel))
                    return;

                _backgroundTaskStartedMessage(logger, backgroundTaskId, batchId, null);
            }

            private static readonly LogLevel _releasingLockLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, Exception> _releasingLockMessage =
                LoggerMessage.Define(
                    _releasingLockLoggingLevel,
                    new EventId(0, nameof(ReleasingLock)),
                    $"Releasing lock");

            public static void ReleasingLock(ILogger logger)
            {
                if (!logger.IsEnabled(_releasingLockLoggingLevel))
                    return;

                _releasingLockMessage(logger, null);
            }
        }
    }
}
