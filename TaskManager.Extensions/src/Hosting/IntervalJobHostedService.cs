/*
 * Runs an abstract job over and over on a dedicated thread for the lifetime of a hosted service.
 * StartAsync creates the thread under a lock. StopAsync cancels the shared token source and joins
 * the thread in the background. The Run loop calls ExecuteJob inside a tracing scope each time
 * CanRun reports that a wait ended without cancellation. The first round runs at once because the
 * first-run event starts signalled, and later rounds wait for the interval timeout. Exceptions
 * from the job are logged and the loop goes on.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TaskManager.Extensions.Diagnostics.Tracing;

namespace TaskManager.Extensions.Hosting
{
    public abstract class IntervalJobHostedService : IHostedService
    {
        /// <summary>
        /// Starts signalled, so the first WaitAny in CanRun returns at once. Because it
        /// auto-resets, that wait clears it, and later rounds fall back to the timeout.
        /// </summary>
        private readonly AutoResetEvent _firstRun = new(true);

        /// <summary>
        /// Guards the thread field, so start and stop do not race over creating, joining or
        /// clearing the worker thread.
        /// </summary>
        private readonly object _syncRoot;
        protected readonly TimeSpan WaitTimeout;
        private Thread? _synchronizationThread;
        /// <summary>
        /// One token source is shared by the loop, the job and StopAsync. Its wait handle is the
        /// last entry returned by GetWaitHandles, which CanRun relies on.
        /// </summary>
        protected readonly CancellationTokenSource CancellationToken;

        protected IntervalJobHostedService(ILogger logger, TimeSpan waitTimeout)
        {
            _syncRoot = new ();
            Logger = logger;
            WaitTimeout = waitTimeout;
            CancellationToken = new ();
        }

        protected ILogger Logger { get; }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            LogStartingHostedService(Logger, null);

            lock (_syncRoot)
            {
                if (_synchronizationThread != null)
                {
                    LogHostedServiceAlreadyRunning(Logger, null);
                    // StopAsync hands back a completed task, so this wait returns at once and does
                    // not wait for the old thread to end.
                    StopAsync(cancellationToken).Wait(cancellationToken);
                }

                _synchronizationThread = new(Run);
                _synchronizationThread.Start();
            }

            LogHostedServiceStarted(Logger, null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns a completed task right away, so the host is not blocked by the join of up to 15
        /// seconds. The work itself runs on the thread pool.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Calling Stop should not block. Thus the task
            Task.Run(() =>
            {
                LogStopSignalReceived(Logger, null);

                lock (_syncRoot)
                {
                    if (_synchronizationThread == null)
                    {
                        LogHostedServiceAlreadyStopped(Logger, null);
                        return;
                    }

                    // Cancelling signals the token's wait handle. That ends the worker's wait in
                    // CanRun with the last index, and a job that watches the token sees it too.
                    CancellationToken.Cancel();

                    var joinTimeout = TimeSpan.FromSeconds(15);
                    // Waits up to 15 seconds for the loop to exit. If the thread is still busy,
                    // Interrupt makes its next blocking wait throw ThreadInterruptedException,
                    // which CanRun catches to end the loop.
                    if (!_synchronizationThread.Join(joinTimeout))
                    {
                        LogThreadJoinTimeout(Logger, null);
                        _synchronizationThread.Interrupt();
                    }

                    // Cleared so that a later StartAsync creates a fresh thread and a repeated
                    // stop logs that the service is already stopped.
                    _synchronizationThread = null;
                }

                LogHostedServiceStopped(Logger, null);
            }, System.Threading.CancellationToken.None);

            return Task.CompletedTask;
        }

        private void Run()
        {
            while (CanRun())
            {
                try
                {
                    // The token is checked again after the wait, so a wait that timed out just as
                    // cancellation arrived does not start another job.
                    if (CancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // Each round gets its own execute-job activity, and disposing the scope stops
                    // it even when the job throws.
                    using (ActivityScope.Start("execute-job"))
                    {
                        LogPerformingJobAction(Logger, null);
                        ExecuteJob(CancellationToken.Token);
                    }
                }
                catch (Exception exception)
                {
                    // The exception is logged and not rethrown, which keeps the worker thread
                    // alive, so one failing round does not end later rounds.
                    LogJobExecutionError(Logger, exception);
                }
            }
        }

        protected abstract void ExecuteJob(CancellationToken token);

        /// <summary>
        /// Returns true when the wait ended because the first-run event was signalled or because it
        /// timed out. Returns false on cancellation or interruption. With the handles [firstRun,
        /// token], a timeout gives WaitHandle.WaitTimeout (258), which is not 1, so the job runs.
        /// Cancellation gives 1, so the loop ends.
        /// </summary>
        protected virtual bool CanRun()
        {
            var handles = GetWaitHandles();
            int result;
            try
            {
                result = WaitHandle.WaitAny(handles, WaitTimeout);
            }
            catch (ThreadInterruptedException)
            {
                // The thread was interrupted by StopAsync after the join timed out; end the loop.
                return false;
            }
            // The stop signal is taken to be the last handle, so any override of GetWaitHandles
            // must keep the token's handle last.
            var index = handles.Length - 1;
            return result != index;
        }

        /// <summary>
        /// A subclass can override this to add handles that wake the loop early, as long as the
        /// cancellation handle stays the final entry.
        /// </summary>
        protected virtual WaitHandle[] GetWaitHandles()
        {
            return new WaitHandle[] { _firstRun, CancellationToken.Token.WaitHandle };
        }
        
        #region Logger Definitions

        /// <summary>
        /// Precompiled log delegates. Each takes the logger and an optional exception, and all use
        /// event id 0 with distinct event names.
        /// </summary>
        private static readonly Action<ILogger, Exception?> LogStartingHostedService = LoggerMessage.Define(LogLevel.Trace, new(0, "HostedServiceStarting"), "Starting hosted service");
        private static readonly Action<ILogger, Exception?> LogHostedServiceAlreadyRunning = LoggerMessage.Define(LogLevel.Debug, new EventId(0, "HostedServiceAlreadyRunning"), "Hosted service already running, stopping it first");
        private static readonly Action<ILogger, Exception?> LogHostedServiceStarted = LoggerMessage.Define(LogLevel.Trace, new(0, "HostedServiceStarted"), "Hosted service started");
        private static readonly Action<ILogger, Exception?> LogStopSignalReceived = LoggerMessage.Define(LogLevel.Trace, new(0, "StopSignalReceived"), "Received hosted service stop command");
        private static readonly Action<ILogger, Exception?> LogHostedServiceAlreadyStopped = LoggerMessage.Define(LogLevel.Debug, new(0, "HostedServiceAlreadyStopped"), "Hosted service already stopped");
        private static readonly Action<ILogger, Exception?> LogThreadJoinTimeout = LoggerMessage.Define(LogLevel.Warning, new(0, "ThreadJoinTimeout"), "Thread didn't gracefully join, aborting");
        private static readonly Action<ILogger, Exception?> LogHostedServiceStopped = LoggerMessage.Define(LogLevel.Trace, new(0, "HostedServiceStopped"), "Hosted service stopped");
        private static readonly Action<ILogger, Exception?> LogPerformingJobAction = LoggerMessage.Define(LogLevel.Trace, new(0, "PerformingJobAction"), "Performing job action");
        private static readonly Action<ILogger, Exception?> LogJobExecutionError = LoggerMessage.Define(LogLevel.Error, new(0, "JobExecutionError"), "An error occured while executing job");


        #endregion
    }
}
