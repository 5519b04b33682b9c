/*
 * Keeps one heartbeat monitor per server authority in a static dictionary and answers online
 * checks from that monitor's IsAlive. The first check for a scheme, host and port creates and
 * starts a monitor, and later checks only read its last state. Reset swaps in an empty dictionary
 * at once and stops and disposes the old monitors on a background task. Stop removes and stops
 * every monitor inline.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using TaskManager.Common.Extensions.Task;
using TaskManager.Infrastructure.Networking;

namespace TaskManager.Infrastructure.Remoting;

public static partial class ServerMonitor
{
    private static ConcurrentDictionary<string, ServerHeartbeatMonitor> _serversMonitors;
    private static CancellationTokenSource _cancellationTokenSource;

    static ServerMonitor()
    {
        _serversMonitors = new ConcurrentDictionary<string, ServerHeartbeatMonitor>();
        _cancellationTokenSource = new CancellationTokenSource();
    }

    /// <summary>
    /// Returns true whenever a debugger is attached. Otherwise it returns the monitor's IsAlive,
    /// which is null right after creation, so callers must treat null as unknown.
    /// </summary>
    public static async Task<bool?> CheckIsOnline(Uri uri, ILoggerFactory loggerFactory, ISystemWebProxy systemWebProxy)
    {
        if (System.Diagnostics.Debugger.IsAttached)
            return true;

        var serverUri = uri.GetLeftPart(UriPartial.Authority);
        if (!_serversMonitors.TryGetValue(serverUri, out var heartbeatMonitor))
        {
            heartbeatMonitor = new ServerHeartbeatMonitor(new Uri(serverUri), loggerFactory, systemWebProxy);
            // Only the caller whose TryAdd wins starts its monitor. A concurrent loser keeps its
            // own unstarted instance for this call's result.
            if (_serversMonitors.TryAdd(serverUri, heartbeatMonitor))
                await heartbeatMonitor.Start();
        }
        
        return heartbeatMonitor?.IsAlive;
    }

    public static void Reset(ILoggerFactory loggerFactory)
    {
        var logger = loggerFactory.CreateLogger("Remoting.ServerMonitor");
        
        Log.ResettingCache(logger);
        // After the exchange, new CheckIsOnline calls build fresh monitors while the old ones are
        // being shut down.
        var runningMonitors = Interlocked.Exchange(ref _serversMonitors, new ConcurrentDictionary<string, ServerHeartbeatMonitor>());
        Log.CacheReset(logger);

        if (runningMonitors != null)
        {
            // Stopping can block for up to about 31 seconds per monitor, so the work runs as a
            // long-running background task that callers do not wait on.
            Task.Factory.StartNew(() =>
            {
                Log.ClearingPreviouslyRunningMonitors(logger, runningMonitors.Count);
                foreach (var item in runningMonitors)
                {
                    try
                    {
                        Log.ClearingMonitor(logger, item.Key);
                        item.Value.Stop().Wait();
                    }
                    catch (Exception ex)
                    {
                        Log.ClearingMonitorFailed(logger, item.Key, ex);
                    }
                    finally
                    {
                        try
                        {
                            // Dispose runs even if Stop failed, and any exception from it is
                            // dropped so the loop continues to the next monitor.
                            item.Value.Dispose();
                        }
                        catch
                        {
                            // ignored
                        }

                        runningMonitors.TryRemove(item.Key, out _);
                    }
                }
            }, TaskCreationOptions.LongRunning).FireAndForget();
        }
    }

    public static void Start()
    {
        _cancellationTokenSource = new CancellationTokenSource();
    }
    
    public static void Stop()
    {
        _cancellationTokenSource.Cancel();
        // Unlike Reset, monitors are stopped inline, and an exception from one Stop stops the
        // loop for the rest.
        foreach (var serverUri in _serversMonitors.Keys)
            if (_serversMonitors.TryRemove(serverUri, out var monitor))
                using (monitor)
                    monitor.Stop().Wait();
    }

    private static partial class Log
    {
        [LoggerMessage(0, LogLevel.Debug, "Resetting servers monitors cache")]
        public static partial void ResettingCache(ILogger logger);
        
        [LoggerMessage(1, LogLevel.Debug, "Servers monitors cache reset")]
        public static partial void CacheReset(ILogger logger);
        
        [LoggerMessage(2, LogLevel.Debug, "Clearing {count} previously running monitors")]
        public static partial void ClearingPreviouslyRunningMonitors(ILogger logger, int count);

        [LoggerMessage(3, LogLevel.Trace, "Clearing monitor for {monitor}")]
        public static partial void ClearingMonitor(ILogger logger, string monitor);
        
        [LoggerMessage(4, LogLevel.Error, "Clearing monitor for {monitor} failed")]
        public static partial void ClearingMonitorFailed(ILogger logger, string monitor, Exception exception);
    }
}
