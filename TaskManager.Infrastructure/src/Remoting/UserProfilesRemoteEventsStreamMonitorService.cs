/*
 * Ties the monitor to the generic host lifecycle: host start calls Start, and host stop calls
 * Stop. Both run synchronously and return a completed task.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Remoting;

public class UserProfilesRemoteEventsStreamMonitorService : IHostedService
{
    private readonly ILogger<UserProfilesRemoteEventsStreamMonitorService> _logger;
    private readonly UserProfilesRemoteEventsStreamMonitor _monitor;

    public UserProfilesRemoteEventsStreamMonitorService(ILogger<UserProfilesRemoteEventsStreamMonitorService> logger, UserProfilesRemoteEventsStreamMonitor monitor)
    {
        _logger = logger;
        _monitor = monitor;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogTrace("Starting user profile remote events stream monitor service");
        _monitor.Start();
        _logger.LogInformation("User profile remote events stream monitor service started");

        return Task.CompletedTask;
    }

    /// <summary>
    /// The token is ignored, so host shutdown waits through Stop's monitor stops and a join of up
    /// to 30 seconds.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogTrace("Stopping user profile remote events stream service");
        _monitor.Stop();
        _logger.LogInformation("User profile remote events stream monitor service stopped");

        return Task.CompletedTask;
    }
}
