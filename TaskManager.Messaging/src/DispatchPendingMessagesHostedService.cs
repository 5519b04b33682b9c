/*
 * Background job that periodically asks IDispatchPendingMessages to drain stored messages. It runs
 * every 500 ms in the Development environment and every 5 s otherwise; scheduling and Logger come
 * from IntervalJobHostedService.
 */
namespace TaskManager.Messaging;

using Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

internal class DispatchPendingMessagesHostedService : IntervalJobHostedService
{
    private static readonly Action<ILogger, Exception?> LogDispatchingMessages =
        LoggerMessage.Define(LogLevel.Trace, new EventId(0, "DispatchingMessages"), "Dispatching pending messages");

    private readonly IServiceProvider _serviceProvider;

    public DispatchPendingMessagesHostedService(
        ILoggerFactory loggerFactory,
        IHostEnvironment environment,
        IServiceProvider serviceProvider)
        : base(
            loggerFactory.CreateLogger<DispatchPendingMessagesHostedService>(),
            environment.IsDevelopment() ? TimeSpan.FromMilliseconds(500) : TimeSpan.FromSeconds(5))
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Dispatch takes no token, so one run keeps going until the queue's Peek returns null.
    /// </summary>
    protected override void ExecuteJob(CancellationToken token)
    {
        // Resolving on each run means the bus is first created when the job first executes;
        // because it is registered as a singleton, every run gets the same instance.
        var dispatchPendingMessages = _serviceProvider.GetRequiredService<IDispatchPendingMessages>();
        
        LogDispatchingMessages(Logger, null);
        
        dispatchPendingMessages.Dispatch();
    }
}
