/*
 * Runs cyclic-issue repetition on a dedicated thread that loops until its cancellation token is
 * cancelled. Start and Stop take the same lock, and Start stops any running thread first. The loop
 * first asks CanRun whether to go on. CanRun lets the first pass through at once; after that it
 * waits up to an hour and stops when cancellation is signalled. Each pass waits for the
 * hosted-service delay, then runs one repetition inside an activity scope. Exceptions are logged
 * and the loop continues.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using TaskManager.Extensions.Diagnostics.Tracing;

namespace TaskManager.Infrastructure.Cycles
{
    public class CyclicIssuesRepetitionWorker
    {
        private readonly ILogger _logger;
        private readonly object _syncRoot;

        private Thread _synchronizationThread;
        private CancellationTokenSource _cancellationToken;
        private readonly IRepeatCyclicIssues _cyclicIssuesRepetitionService;
        private readonly AutoResetEvent _firstRun;
        private readonly IDelayHostedService _executionDelay;

        public CyclicIssuesRepetitionWorker(ILoggerFactory loggerFactory,
                                            IRepeatCyclicIssues cyclicIssuesRepetitionService,
                                            IDelayHostedService executionDelay)
        {
            _cyclicIssuesRepetitionService = cyclicIssuesRepetitionService;
            _executionDelay = executionDelay;
            _syncRoot = new object();
            _logger = loggerFactory.CreateLogger(typeof(CyclicIssuesRepetitionWorker).Name);
            // Created signalled and auto-resetting, so only the first CanRun call on this instance
            // returns at once. Later calls, including ones after a restart, wait for the timeout.
            _firstRun = new AutoResetEvent(true);
        }

        public void Start()
        {
            _logger.LogTrace("Received worker start command");
            lock (_syncRoot)
            {
                _logger.LogTrace("Starting worker");
                if (_synchronizationThread != null)
                {
                    _logger.LogWarning("Worker already running, stopping it first");
                    // Stop takes the same lock again; this works because Monitor locks are
                    // re-entrant for the owning thread.
                    Stop();
                }

                _logger.LogDebug("Creating thread");
                _synchronizationThread = new Thread(Run);
                // Assigned before the thread is started because Run reads this field on its first
                // call to CanRun.
                _cancellationToken = new CancellationTokenSource();
                _logger.LogDebug("Thread created");

                _logger.LogTrace("Starting thread");
                _synchronizationThread.Start();
            }
            _logger.LogInformation("Synchronization worker started");
        }

        public void Stop()
        {
            _logger.LogTrace("Received worker stop command");
            lock (_syncRoot)
            {
                _logger.LogTrace("Stopping worker");
                if (_synchronizationThread == null)
                {
                    _logger.LogWarning("Worker already stopped");
                    return;
                }

                _logger.LogDebug("Setting cancellation token");
                _cancellationToken.Cancel();

                _logger.LogDebug("Joining thread");
                // If the thread has not ended within 30 seconds it is interrupted. That raises
                // ThreadInterruptedException on it when it next blocks, and the field is cleared
                // without waiting further.
                if (!_synchronizationThread.Join(TimeSpan.FromSeconds(30)))
                {
                    _logger.LogWarning("Thread didn't gracefully join, aborting");
                    _synchronizationThread.Interrupt();
                }
                _synchronizationThread = null;
            }
            _logger.LogInformation("Synchronization worker stopped");
        }

        private void Run()
        {
            while (CanRun())
                try
                {
                    _logger.LogTrace("Running cycles repetition loop");
                    // Uses the same token, so Stop's cancellation also reaches this wait and the
                    // repetition call below.
                    _executionDelay.WaitForDelay(HostedServiceDelay.Timeout, _cancellationToken.Token);

                    _logger.LogTrace("Performing cycles repetition");

                    using (ActivityScope.Start("cyclic-issue-repetition"))
                        _cyclicIssuesRepetitionService.Repeat(_cancellationToken.Token);

                    _logger.LogTrace("Cycles repeated ");
                    _logger.LogTrace("Cycles repetition loop finished");
                } catch(Exception ex)
                {
                    _logger.LogError(ex, "Cycles repetition error");
                }
        }

        private bool CanRun()
        {
            const int CancellationTimeout = 1; //Hour
            // Index 0 means the first-run event fired, index 1 means cancellation, and 258 is
            // WaitHandle.WaitTimeout. Run continues on 0 or on timeout and stops on cancellation.
            int triggerResult = WaitHandle.WaitAny(
                new[] { _firstRun, _cancellationToken.Token.WaitHandle },
                TimeSpan.FromHours(CancellationTimeout));
            const int WaitTimeoutTriggerResult = 258;
            const int FirstRunTriggerResult = 0;
            return triggerResult == FirstRunTriggerResult
                || triggerResult == WaitTimeoutTriggerResult;
        }
    }
}
