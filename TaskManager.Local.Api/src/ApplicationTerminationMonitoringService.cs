/*
 * Passes the host's start and stop on to an ApplicationTerminationMonitorWorker and logs around
 * each call: a trace entry before it and an information entry after it returns. StartAsync and
 * StopAsync call the worker synchronously and return a completed task, so the host waits until
 * Start or Stop returns. The cancellation token is not passed to the worker. Log messages come
 * from delegates built once and cached in the nested Log class.
 */
using TaskManager.Local.Api.Infrastructure;

namespace TaskManager.Local.Api;

public class ApplicationTerminationMonitoringService : IHostedService
{
    private readonly ApplicationTerminationMonitorWorker _worker;
    private readonly ILogger<ApplicationTerminationMonitoringService> _logger;

    public ApplicationTerminationMonitoringService(
        ApplicationTerminationMonitorWorker worker,
        ILogger<ApplicationTerminationMonitoringService> logger
    )
    {
        _worker = worker;
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        Log.StartingService(_logger);

        // If Start throws, the "started" entry is not written and the exception leaves StartAsync
        // for the host to handle.
        _worker.Start();

        Log.ServiceStarted(_logger);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        Log.StoppingService(_logger);

        // If Stop throws, the "stopped" entry is skipped in the same way.
        _worker.Stop();

        Log.ServiceStopped(_logger);
        return Task.CompletedTask;
    }

    /// <summary>
    /// LoggerMessage.Define builds each delegate once. All four share event id 0 and are told apart
    /// by event name. Trace marks a step in progress and Information marks a finished one.
    /// </summary>
    private static class Log
    {
        private static readonly Action<ILogger, Exception?> _startingServiceMessage = LoggerMessage.Define(
            LogLevel.Trace,
            new EventId(0, nameof(StartingService)),
            "Starting application termination monitoring service"
        );

        private static readonly Action<ILogger, Exception?> _serviceStartedMessage = LoggerMessage.Define(
            LogLevel.Information,
            new EventId(0, nameof(ServiceStarted)),
            "Application termination monitoring service started"
        );

        private static readonly Action<ILogger, Exception?> _stoppingServiceMessage = LoggerMessage.Define(
            LogLevel.Trace,
            new EventId(0, nameof(StoppingService)),
            "Stopping application termination monitoring service"
        );

        private static readonly Action<ILogger, Exception?> _serviceStoppedMessage = LoggerMessage.Define(
            LogLevel.Information,
            new EventId(0, nameof(ServiceStopped)),
            "Application termination monitoring service stopped"
        );

        public static void StartingService(ILogger logger)
        {
            _startingServiceMessage(logger, null);
        }

        public static void ServiceStarted(ILogger logger)
        {
            _serviceStartedMessage(logger, null);
        }

        public static void StoppingService(ILogger logger)
        {
            _stoppingServiceMessage(logger, null);
        }

        public static void ServiceStopped(ILogger logger)
        {
            _serviceStoppedMessage(logger, null);
        }
    }
}
