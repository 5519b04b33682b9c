/*
 * Hosted service that starts and stops every registered ping metrics listener together with the
 * host, unless the metrics:ping-custom-metrics:enabled setting is false (it defaults to true).
 * StartAsync opens a child Autofac lifetime scope, resolves all IPingMetricsEventListener
 * registrations from it and starts each one. StopAsync stops the same listeners and then disposes
 * the scope. The scope and listener list are held between the two calls, and the nested Log class
 * writes the lifecycle messages through cached logger delegates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Autofac;
using TaskManager.Infrastructure.Performance.Listeners;

namespace TaskManager.Infrastructure.Performance;

public class PrometheusPingMetricsReporterHostedService : IHostedService
{
    private readonly ILifetimeScope _rootScope;
    /// <summary>
    /// Owned by this service from StartAsync until StopAsync disposes it; null while disabled or
    /// before start.
    /// </summary>
    private ILifetimeScope? _serviceScope;
    private System.Collections.Generic.IEnumerable<IPingMetricsEventListener>? _listeners;
    private readonly bool _isEnabled;
    private readonly ILogger _logger;

    public PrometheusPingMetricsReporterHostedService(
        ILifetimeScope rootScope,
        IConfiguration configuration,
        ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<PrometheusPingMetricsReporterHostedService>();

        var pingMetricsSection = configuration.GetSection("metrics:ping-custom-metrics");
        _isEnabled = pingMetricsSection.GetValue("enabled", true);
        _rootScope = rootScope;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        if (!_isEnabled)
        {
            Log.Disabled(_logger);
            return Task.CompletedTask;
        }

        Log.Starting(_logger);

        // A dedicated scope ties the listeners' lifetime to this service, so disposing it in
        // StopAsync releases what was resolved here.
        _serviceScope = _rootScope.BeginLifetimeScope();
        // Resolving IEnumerable yields every registered listener; with none registered the loop
        // does nothing.
        _listeners = _serviceScope.Resolve<System.Collections.Generic.IEnumerable<IPingMetricsEventListener>>();
        foreach (var listener in _listeners)
        {
            listener.StartListening();
        }

        Log.Started(_logger);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        Log.Stopping(_logger);

        if (!_isEnabled)
        {
            Log.Stopped(_logger);
            return Task.CompletedTask;
        }

        // Null when StartAsync has not run, so a stop before any start only logs.
        if (_listeners is not null)
        {
            foreach (var listener in _listeners)
            {
                listener.StopListening();
            }
        }

        // Disposed only after the listeners are stopped, so they are still usable while
        // StopListening runs.
        _serviceScope?.Dispose();

        Log.Stopped(_logger);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Message helpers built once with LoggerMessage.Define; each checks IsEnabled before calling
    /// its delegate, so a disabled level costs only that check. Starting logs at Information and
    /// every other message at Trace, and all of them share event id 0 and are told apart by name.
    /// </summary>
    private static class Log
    {
        private const LogLevel DisabledLoggingLevel = LogLevel.Trace;
        private const LogLevel StartingLoggingLevel = LogLevel.Information;
        private const LogLevel StartedLoggingLevel = LogLevel.Trace;
        private const LogLevel StoppingLoggingLevel = LogLevel.Trace;
        private const LogLevel StoppedLoggingLevel = LogLevel.Trace;

        private static readonly Action<ILogger, Exception?> DisabledMessage =
            LoggerMessage.Define(DisabledLoggingLevel, new EventId(0, nameof(Disabled)),
                $"Prometheus metrics pusher is disabled.");

        private static readonly Action<ILogger, Exception?> StartingMessage =
            LoggerMessage.Define(StartingLoggingLevel, new EventId(0, nameof(Starting)), "Starting hosted service");

        private static readonly Action<ILogger, Exception?> StartedMessage =
            LoggerMessage.Define(StartedLoggingLevel, new EventId(0, nameof(Started)),
                $"Starting Prometheus metrics pusher");

        private static readonly Action<ILogger, Exception?> StoppingMessage =
            LoggerMessage.Define(StoppingLoggingLevel, new EventId(0, nameof(Stopping)),
                $"Received hosted service stop command");

        private static readonly Action<ILogger, Exception?> StoppedMessage =
            LoggerMessage.Define(StoppedLoggingLevel, new EventId(0, nameof(Stopped)),
                $"Hosted service stopped");

        public static void Disabled(ILogger logger)
        {
            if (logger.IsEnabled(DisabledLoggingLevel))
            {
                DisabledMessage(logger, null);
            }
        }

        public static void Starting(ILogger logger)
        {
            if (logger.IsEnabled(StartingLoggingLevel))
            {
                StartingMessage(logger, null);
            }
        }

        public static void Started(ILogger logger)
        {
            if (logger.IsEnabled(StartedLoggingLevel))
            {
                StartedMessage(logger, null);
            }
        }

        public static void Stopping(ILogger logger)
        {
            if (logger.IsEnabled(StoppingLoggingLevel))
            {
                StoppingMessage(logger, null);
            }
        }

        public static void Stopped(ILogger logger)
        {
            if (logger.IsEnabled(StoppedLoggingLevel))
            {
                StoppedMessage(logger, null);
            }
        }
    }
}
