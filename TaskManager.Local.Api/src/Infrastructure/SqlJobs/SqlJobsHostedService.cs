/*
 * Runs each injected SQL job on its own timer and stops them all on shutdown. Every tick starts a
 * run without waiting for it. The run looks up the current user profile, opens a background scope
 * nested into a user lifetime scope with a user logging scope, takes a database connection from it
 * and executes the job unless it is already running. Duration is logged on both success and
 * failure, and the job's flags decide whether the notifier hears of either. StopAsync cancels the
 * shared token source before disposing the timers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.Extensions.Logging;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.SqlJobs;

namespace TaskManager.Local.Api.Infrastructure.SqlJobs;

public class SqlJobsHostedService : IHostedService
{
    private readonly IEnumerable<ISqlJob> _jobs;
    private readonly List<Timer> _timers;
    /// <summary>
    /// Shared by every run; once cancelled in StopAsync it stops new runs at their first check and
    /// is the token already executing jobs were given.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource;
    private readonly ILogger _logger;
    private readonly INotifyAfterJobExecution _notifier;
    private readonly IUserProfilesService _userProfiles;
    private readonly ILifetimeScope _scope;

    public SqlJobsHostedService(
        ILoggerFactory loggerFactory,
        IEnumerable<ISqlJob> jobs,
        INotifyAfterJobExecution notifier,
        IUserProfilesService userProfiles,
        ILifetimeScope scope)
    {
        _notifier = notifier;
        _userProfiles = userProfiles;
        _scope = scope;
        // Copied into a list so the Count() below and the loop in StartAsync walk one fixed set of
        // jobs.
        _jobs = jobs.ToList();
        _timers = new List<Timer>(_jobs.Count());
        _cancellationTokenSource = new CancellationTokenSource();
        _logger = loggerFactory.CreateLogger("SqlJob.HostedService");
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        foreach (var job in _jobs)
        {
            // The job object travels as timer state back into ExecuteJob. The first tick comes ten
            // seconds after start, then one every RepeatsEvery; with a five-minute period runs
            // start at 0:10, 5:10, 10:10. Ticks fire on schedule even if the previous run is still
            // going, so overlap is filtered only by the job's IsRunning check.
            var timer = new Timer(ExecuteJob, job, dueTime: TimeSpan.FromSeconds(10), period: job.RepeatsEvery);
            _timers.Add(timer);
        }
        return Task.CompletedTask;
    }

    private void ExecuteJob(object state)
    {
        // The task is discarded so the timer callback returns at once while the run continues
        // asynchronously.
        _ = ExecuteJobAsync(state);
    }

    private async Task ExecuteJobAsync(object state)
    {
        // The profile is read anew on each tick, so the job runs for whichever user is current
        // then; with none the tick is only logged and skipped.
        var profile = _userProfiles.GetCurrentUserProfile();
        if (profile == null)
        {
            Log.ProfileNotFound(_logger);
            return;
        }

        Log.BeginningUserScope(_logger);
        // Both scopes here are disposed when this method finishes, which is after the awaited job
        // run, so they stay available for the whole run.
        using var userScope = _scope.BeginBackgroundServiceScope().BeginUserLifetimeScope(profile);
        using var profileLogger = userScope.Resolve<ILoggerFactory>().CreateLogger(GetType().Name).BeginUserScope(
            userId: (string)profile.UserId,
            userInstanceId: profile.InstanceId);
        
        await ExecuteScopedJobAsync(userScope, state);
    }

    private async Task ExecuteScopedJobAsync(ILifetimeScope userScope, object state)
    {
        // Started before the try so failures also report an elapsed time.
        var sw = Stopwatch.StartNew();
        // Declared outside the try so the catch can name the job; it stays null if the failure
        // happens before the cast.
        ISqlJob job = null;
        try
        {
            // Ticks still pending when StopAsync runs end here without executing.
            if (_cancellationTokenSource.IsCancellationRequested)
                return;

            job = (ISqlJob)state;

            if (job.IsRunning)
            {
                Log.JobAlreadyRunning(_logger, job);
                return;
            }

            Log.ExecutingJob(_logger, job);

            // The connection comes from the user scope and is disposed when the try block ends,
            // whether the job completes or throws.
            using var db = userScope.Resolve<IDbConnectionFactory>().Create();
            await job.ExecuteAsync(db, _cancellationTokenSource.Token);

            sw.Stop();
            Log.JobSucceeded(_logger, job, sw.Elapsed);

            // Notification on success and on failure are opted into separately by each job.
            if (job.NotifyAfterSuccessExecution)
                _notifier.NotifySuccess(job.Name, ApplicationTime.UtcNow, sw.Elapsed);
        }
        catch (Exception e)
        {
            sw.Stop();
            Log.JobFailed(_logger, job, sw.Elapsed, e);
            if (job?.NotifyAfterFailedExecution ?? false)
                _notifier.NotifyFailed(job.Name, ApplicationTime.UtcNow, sw.Elapsed);
        }
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Signal cancellation to the executing method
        _cancellationTokenSource.Cancel();
        // Iterates a copy because timers are removed from _timers inside the loop, which would
        // otherwise break the enumeration.
        foreach(var timer in _timers.ToList())
        {
            // Changing the due time to Infinite stops further ticks before the timer is disposed.
            timer.Change(Timeout.Infinite, 0);
            timer.Dispose();
            _timers.Remove(timer);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Logging goes through precompiled LoggerMessage delegates, each guarded by IsEnabled so
    /// nothing is formatted when its level is off. Failures log at Error, start and success at
    /// Debug, and scope entry at Trace. A null job is logged by the name "&lt;unknown&gt;".
    /// </summary>
    static class Log
    {
        const LogLevel _executingJobLoggingLevel = LogLevel.Debug;
        const LogLevel _jobFailedLoggingLevel = LogLevel.Error;
        const LogLevel _jobSucceededLoggingLevel = LogLevel.Debug;
        const LogLevel _jobAlreadyRunningLoggingLevel = LogLevel.Debug;
        const LogLevel ProfileNotFoundLoggingLevel = LogLevel.Debug;
        const LogLevel BeginningUserScopeLoggingLevel = LogLevel.Trace;

        static readonly Action<ILogger, Exception> ProfileNotFoundMessage = LoggerMessage.Define(
            ProfileNotFoundLoggingLevel, new EventId(0, nameof(ProfileNotFound)), "Current user profile not found");

        public static void ProfileNotFound(ILogger logger)
        {
            if (logger.IsEnabled(ProfileNotFoundLoggingLevel))
                ProfileNotFoundMessage(logger, null);
        }

        static readonly Action<ILogger, Exception> BeginningUserScopeMessage = LoggerMessage.Define(
            BeginningUserScopeLoggingLevel, new EventId(0, nameof(BeginningUserScope)), "Beginning user profile scope");

        public static void BeginningUserScope(ILogger logger)
        {
            if (logger.IsEnabled(BeginningUserScopeLoggingLevel))
                BeginningUserScopeMessage(logger, null);
        }
            
        #region ExecutingJob

        static readonly Action<ILogger, string, Exception> ExecutingJobMessage = LoggerMessage.Define<string>(
            _executingJobLoggingLevel, new EventId(0, nameof(ExecutingJob)), "Executing job of type {JobName}");

        public static void ExecutingJob(ILogger logger, ISqlJob job)
        {
            if (logger.IsEnabled(_executingJobLoggingLevel))
                ExecutingJobMessage(logger, job?.Name ?? "<unknown>", null);
        }

        #endregion ExecutingJob

        #region JobFailed

        static readonly Action<ILogger, string, TimeSpan, Exception> JobFailedMessage = LoggerMessage.Define<string, TimeSpan>(
            _jobFailedLoggingLevel, new EventId(0, nameof(JobFailed)), "Job type of {JobName} failed, execution time: {ExecutionTime}");

        public static void JobFailed(ILogger logger, ISqlJob job, TimeSpan timeSpan, Exception e)
        {
            if (logger.IsEnabled(_jobFailedLoggingLevel))
                JobFailedMessage(logger, job?.Name ?? "<unknown>", timeSpan, e);
        }

        #endregion JobFailed

        #region JobSucceeded

        static readonly Action<ILogger, string, TimeSpan, Exception> JobSucceededMessage = LoggerMessage.Define<string, TimeSpan>(
            _jobSucceededLoggingLevel, new EventId(0, nameof(JobSucceeded)), "Job type of {JobName} succeeded, execution time: {ExecutionTime}");

        public static void JobSucceeded(ILogger logger, ISqlJob job, TimeSpan timeSpan)
        {
            if (logger.IsEnabled(_jobSucceededLoggingLevel))
                JobSucceededMessage(logger, job?.Name ?? "<unknown>", timeSpan, null);
        }

        #endregion JobSucceeded

        #region JobAlreadyRunning

        static readonly Action<ILogger, string, Exception> JobAlreadyRunningMessage = LoggerMessage.Define<string>(
            _jobAlreadyRunningLoggingLevel, new EventId(0, nameof(JobAlreadyRunning)), "Job type of {JobName} already running");

        public static void JobAlreadyRunning(ILogger logger, ISqlJob job)
        {
            if (logger.IsEnabled(_jobAlreadyRunningLoggingLevel))
                JobAlreadyRunningMessage(logger, job?.Name ?? "<unknown>", null);
        }

        #endregion JobAlreadyRunning
    }
}
