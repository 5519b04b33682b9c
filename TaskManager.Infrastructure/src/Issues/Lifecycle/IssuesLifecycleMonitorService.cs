/*
 * Hosts the issues lifecycle monitor: on host start it starts the injected worker, and on host
 * stop it stops it, with logging around each step. Both methods finish synchronously and return an
 * already completed task. The nested Log class holds logging delegates built once.
 * IssueWithLifecycleLastCheckDate pairs an issue id with the time its lifecycle was last checked.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TaskManager.Common;
using TaskManager.Extensions.Logging;
using TaskManager.Infrastructure.DI;
using ILifetimeScope = Autofac.ILifetimeScope;

namespace TaskManager.Infrastructure.Issues.Lifecycle
{
  public class IssuesLifecycleMonitorService : IHostedService
  {
    private readonly ILogger<IssuesLifecycleMonitorService> _logger;
    private readonly MonitorIssuesLifecyclesWorker _worker;

    public IssuesLifecycleMonitorService(ILogger<IssuesLifecycleMonitorService> logger,
                                         MonitorIssuesLifecyclesWorker worker)
    {
      _logger = logger;
      _worker = worker;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
      Log.Starting(_logger);
      // Start is called inline, so host startup continues only after it returns; the cancellation
      // token is not passed to it.
      _worker.Start();
      Log.Started(_logger);
      return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
      Log.Stopping(_logger);
      // Stop is called inline, so StopAsync returns only once the worker's Stop has returned.
      _worker.Stop();
      Log.Stopped(_logger);

      return Task.CompletedTask;
    }

    /// <summary>
    /// LoggerMessage.Define builds each delegate once; the wrappers pass null for the exception
    /// argument.
    /// </summary>
    private static class Log
    {
      private static readonly Action<ILogger, Exception> _starting =
        LoggerMessage.Define(LogLevel.Trace, new EventId(0, "Starting"), "Starting issues lifecycles monitor service");

      private static readonly Action<ILogger, Exception> _started =
        LoggerMessage.Define(LogLevel.Information, new EventId(0, "Starting"), "Issues lifecycles monitor service started");

      private static readonly Action<ILogger, Exception> _stopping =
        LoggerMessage.Define(LogLevel.Trace, new EventId(0, "Starting"), "Stopping issues lifecycles monitor service");

      private static readonly Action<ILogger, Exception> _stopped =
        LoggerMessage.Define(LogLevel.Information, new EventId(0, "Starting"), "Issues lifecycles monitor service stopped");

      public static void Starting(ILogger logger)
      {
        _starting(logger, null);
      }

      public static void Started(ILogger logger)
      {
        _started(logger, null);
      }

      public static void Stopping(ILogger logger)
      {
        _stopping(logger, null);
      }

      public static void Stopped(ILogger logger)
      {
        _stopped(logger, null);
      }
    }
  }

  public class IssueWithLifecycleLastCheckDate
  {
    public string IssueId { get; protected set; }
    public DateTime? LastCheckDate { get; protected set; }

    public IssueWithLifecycleLastCheckDate(string issueId, DateTime? lastCheckDate)
    {
      IssueId = issueId;
      // SpecifyKind relabels the value as UTC without shifting it: an unspecified-kind 09:00 stays
      // 09:00 but counts as UTC in later local-time conversions. Null stays null.
      LastCheckDate = lastCheckDate.HasValue
                        ? DateTime.SpecifyKind(lastCheckDate.Value, DateTimeKind.Utc)
                        : (DateTime?)null;
    }
  }
}
