/*
 * Adds a host extension that logs every unhandled exception in the AppDomain at Critical level,
 * with its IsTerminating flag. After logging, the handler waits five seconds before returning.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TaskManager.Local.Api;

public static class WebHostBuilderExtensions
{
    private static readonly Action<ILogger, bool, Exception?> LogUnhandledException = LoggerMessage.Define<bool>(
        LogLevel.Critical, 
        new EventId(0, "UnhandledException"),
        "An unhandled exception has occured (IsTerminating: {isTerminating})");

    public static IHost UseUnhandledExceptionObserver(this IHost host)
    {
        // This resolves from the built host's services, so it must be called after the host is
        // built.
        var loggerFactory = (ILoggerFactory) host.Services.GetService(typeof(ILoggerFactory))!;

        AttachUnhandledExceptionObserver(loggerFactory);
        
        return host;
    }

    private static void AttachUnhandledExceptionObserver(ILoggerFactory loggerFactory)
    {
        var logger = loggerFactory.CreateLogger("Ping.Host");

        AppDomain.CurrentDomain.UnhandledException +=
        (
            object? sender,
            UnhandledExceptionEventArgs eventArgs
        ) =>
        {
            // ExceptionObject need not be an Exception. When it is not, the entry is logged with
            // no exception attached.
            LogUnhandledException(logger, eventArgs.IsTerminating, eventArgs.ExceptionObject as Exception);

            // The five-second pause runs after each logged exception, so a terminating process
            // goes on for at least that long after the entry is written.
            Thread.Sleep(TimeSpan.FromSeconds(5));
        };
    }
}
