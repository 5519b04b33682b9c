/*
 * Ties the static ServerMonitor to the host lifetime. On start it starts the monitor and awaits
 * one online check of the configured base address, using the logger factory and the system web
 * proxy. On stop it stops the monitor.
 */
using TaskManager.Extensions;
using TaskManager.Infrastructure.Networking;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Remoting;

public class RemoteEventsStreamServerMonitorHostedService : IHostedService
{
    private readonly IConfigureRemoteEventStreams _configuration;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ISystemWebProxy _systemWebProxy;

    public RemoteEventsStreamServerMonitorHostedService(
        IConfigureRemoteEventStreams configuration,
        ILoggerFactory loggerFactory,
        ISystemWebProxy systemWebProxy)
    {
        _configuration = configuration;
        _loggerFactory = loggerFactory;
        _systemWebProxy = systemWebProxy;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        ServerMonitor.Start();
        await ServerMonitor.CheckIsOnline(_configuration.BaseAddress, _loggerFactory, _systemWebProxy);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        ServerMonitor.Stop();
        
        return Task.CompletedTask;
    }
}
