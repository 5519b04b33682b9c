/*
 * Runs each registered SQL job on its own timer while the host is up. StartAsync creates one timer
 * per job with a ten-second first delay and the job's RepeatsEvery as the period. Each tick runs
 * ExecuteJobAsync, which opens a connection from the factory, runs the job, logs the outcome and
 * calls the notifier when the job asks for it. One cancellation source is shared by all ticks.
 * StopAsync cancels it, so later ticks return at once and running jobs see a cancelled token, then
 * stops and disposes every timer.
 */
using System.Diagnostics;
using Dapper;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TaskManager.Common;
using TaskManager.Common.DataAccess;

namespace TaskManager.Infrastructure.SqlJobs;

public class SqlJobsHostedService : IHostedService
{
    private readonly IDbConnectionFactory _dbConnectionFactory;
    private readonly IEnumerable<ISqlJob> _jobs;
    private readonly List<Timer> _timers;
    /// <summary>
    /// Created here and cancelled only by StopAsync; it is not linked to the tokens passed to
    /// StartAsync or StopAsync.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource;
    private readonly ILogger _logger;
    private readonly INotifyAfterJobExecution _notifier;

    public SqlJobsHostedService(
        ILoggerFactory loggerFactory,
        IDbConnectionFactory dbConnectionFactory,
        IEnumerable<ISqlJob> jobs,
        INotifyAfterJobExecution notifier)
    {
        _dbConnectionFactory = dbConnectionFactory;
        _notifier = notifier;
        // Materialised once so that StartAsync iterates the same jobs that sized the timer list.
        _jobs = jobs.ToList();
        _timers = new List<Timer>(_jobs.Count());
        _cancellationTokenSource = new CancellationTokenSource();
        // nameof(SqlJob) gives the category prefix, so entries go under SqlJob.HostedService.
        _logger = loggerFactory.CreateLogger($"{nameof(SqlJob)}.HostedService");
    }


    public Task StartAsync(CancellationToken cancellationToken)
    {
        // The job itself is the timer state, handed back to ExecuteJob on each tick. Keeping the
        // timers in _timers also holds references to them until StopAsync. Example: a job with
        // RepeatsEvery of five minutes first runs ten seconds after start, then every five
        // minutes.
        foreach (var job in _jobs) _timers.Add(new Timer(ExecuteJob, job, TimeSpan.FromSeconds(10), job.RepeatsEvery));
        return Task.CompletedTask;
    }

    private void ExecuteJob(object? state)
    {
        ExecuteJobAsync(state); // fire and forget
    }

    private async Task ExecuteJobAsync(object? state)
    {
        var sw = Stopwatch.StartNew();
        ISqlJob? job = null;

        try
        {
            // Ticks that fire after StopAsync has cancelled return here without touching the job.
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                sw.Stop();
                return;
            }

            job = (ISqlJob)state!;

            // A tick that arrives while the job reports IsRunning is logged and skipped. The flag
            // is maintained by the job itself.
            if (job.IsRunning)
            {
                Log.JobAlreadyRunning(_logger, job);
                return;
            }

            Log.ExecutingJob(_logger, job);

            // Each run gets its own connection, disposed when the block ends whether or not the
            // job throws.
            using (var db = _dbConnectionFactory.Create())
            {
                await job.ExecuteAsync(db, _cancellationTokenSource.Token);
                sw.Stop();

                Log.JobSucceeded(_logger, job, sw.Elapsed);

                // Success is logged and notified only after the awaited job completes; the time
                // sent is ApplicationTime.UtcNow at that moment.
                if (job.NotifyAfterSuccessExecution) _notifier.NotifySuccess(job.Name, ApplicationTime.UtcNow, sw.Elapsed);
            }
        }
        catch (Exception ex)
        {
            // Any exception is caught here so it does not escape the fire-and-forget task,
            // including a failed cast of state or a cancellation raised by the job. In that case
            // job may still be null, and the log shows it as <unknown>.
            sw.Stop();
            Log.JobFailed(_logger, job, sw.Elapsed, ex);

            // The null-conditional covers an exception thrown before job was assigned, in which
            // case no notification is sent.
            if (job?.NotifyAfterFailedExecution ?? false) _notifier.NotifyFailed(job.Name, ApplicationTime.UtcNow, sw.Elapsed);
        }
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Cancelling first makes ticks already in flight return early while the timers are being
        // disposed.
        _cancellationTokenSource.Cancel();

        // Iterates a copy because the loop removes from _timers, and changing a List while
        // enumerating it throws.
        foreach (var timer in _timers.ToList())
        {
            // Change with Timeout.Infinite stops further callbacks before Dispose releases the
            // timer.
            timer.Change(Timeout.Infinite, 0);
            timer.Dispose();

            _timers.Remove(timer);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Each formatter is built once with LoggerMessage.Define, and each method checks IsEnabled
    /// first, so nothing is formatted when the level is off. All events share id 0 and differ by
    /// event name.
    /// </summary>
    private static class Log
    {
        private static readonly LogLevel _executingJobLoggingLevel = LogLevel.Debug;

        private static readonly Action<ILogger, string, Exception?> ExecutingJobMessage =
            LoggerMessage.Define<string>(_executingJobLoggingLevel, new EventId(0, nameof(ExecutingJob)), "Executing job of type {JobName}");

        public static void ExecutingJob(ILogger logger, ISqlJob? job)
        {
            if (logger.IsEnabled(_executingJobLoggingLevel))
                ExecutingJobMessage(logger, job?.Name ?? "<unknown>", null);
        }

        private static readonly LogLevel _jobSucceededLoggingLevel = LogLevel.Debug;

        private static readonly Action<ILogger, string, TimeSpan, Exception?> JobSucceededMessage =
            LoggerMessage.Define<string, TimeSpan>(_jobSucceededLoggingLevel, new EventId(0, nameof(JobSucceeded)),
                "Job type of {JobName} succeeded, execution time: {ExecutionTime}");

        public static void JobFailed(ILogger logger, ISqlJob? job, TimeSpan timeSpan, Exception e)
        {
            if (logger.IsEnabled(_jobFailedLoggingLevel))
                JobFailedMessage(logger, job?.Name ?? "<unknown>", timeSpan, e);
        }

        private static readonly LogLevel _jobFailedLoggingLevel = LogLevel.Error;

        private static readonly Action<ILogger, string, TimeSpan, Exception?> JobFailedMessage =
            LoggerMessage.Define<string, TimeSpan>(_jobFailedLoggingLevel, new EventId(0, nameof(JobFailed)),
                "Job type of {JobName} failed, execution time: {ExecutionTime}");

        public static void JobSucceeded(ILogger logger, ISqlJob? job, TimeSpan timeSpan)
        {
            if (logger.IsEnabled(_jobSucceededLoggingLevel))
                JobSucceededMessage(logger, job?.Name ?? "<unknown>", timeSpan, null);
        }

        private static readonly LogLevel _jobAlreadyRunningLoggingLevel = LogLevel.Debug;

        private static readonly Action<ILogger, string, Exception?> JobAlreadyRunningMessage =
            LoggerMessage.Define<string>(_jobAlreadyRunningLoggingLevel, new EventId(0, nameof(JobAlreadyRunning)),
                "Job type of {JobName} already running");

        public static void JobAlreadyRunning(ILogger logger, ISqlJob? job)
        {
            if (logger.IsEnabled(_jobAlreadyRunningLoggingLevel))
                JobAlreadyRunningMessage(logger, job?.Name ?? "<unknown>", null);
        }
    }
}
