/*
 * Tracks whether a server is reachable and answering over a SignalR heartbeat hub at
 * "server/heartbeat" under the server URI. Start launches a dedicated thread that waits a backoff
 * delay, probes the host with a raw TCP connect and, once that succeeds, starts the hub
 * connection. After the first successful start, the hub's automatic reconnect takes over, driven
 * by the nested retry policy. That policy shares the same backoff function and host probe, and
 * refreshes the system web proxy every tenth retry. IsAlive turns true only when a "Pulse" message
 * arrives; failed probes and connection events set it back to false.
 */
using System.Net.Sockets;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using TaskManager.Common;
using TaskManager.Infrastructure.Networking;

namespace TaskManager.Infrastructure.Remoting;

public class ServerHeartbeatMonitor : IDisposable
{
    private static readonly Action<ILogger, Uri, Exception?> LogConnectionStartFailure =
        LoggerMessage.Define<Uri>(
            LogLevel.Debug,
            new EventId(0, "ConnectionStartFailed"),
            "Heartbeat connection for {serverUri} start failed");

    private static readonly Action<ILogger, Uri, Exception?> LogConnectionClosed =
        LoggerMessage.Define<Uri>(
            LogLevel.Debug,
            new EventId(0, "ConnectionClosed"),
            "Heartbeat connection for {serverUri} has been closed");

    private static readonly Action<ILogger, Uri, Exception?> LogReconnecting =
        LoggerMessage.Define<Uri>(
            LogLevel.Trace,
            new EventId(0, "Reconnecting"),
            "Reconnecting heartbeat to {serverUri} because of error");

    private static readonly Action<ILogger, Uri, string?, Exception?> LogReconnected =
        LoggerMessage.Define<Uri, string?>(
            LogLevel.Trace,
            new EventId(0, "Reconnected"),
            "An heartbeat to {serverUri} has been reconnected with id {connectionId}");

    private static readonly Action<ILogger, Uri, Exception?> LogHeartbeatConnected =
        LoggerMessage.Define<Uri>(
            LogLevel.Trace,
            new EventId(0, "HostUnreachable"),
            "Heartbeat connected for {serverUri}");

    private static readonly Action<ILogger, Uri, Exception?> LogPingFailed =
        LoggerMessage.Define<Uri>(
            LogLevel.Trace,
            new EventId(0, "PingFailed"),
            "Ping host for {serverUri} failed");

    private static readonly Action<ILogger, Uri, Exception?> LogReconnectionFailure =
        LoggerMessage.Define<Uri>(
            LogLevel.Error,
            new EventId(0, "ReconnectionFailure"),
            "Heartbeat reconnection failure for {serverUri} failed");
    
    private static readonly TimeSpan MaxBackoffTime = TimeSpan.FromMinutes(1);
    
    private readonly Uri _serverUri;
    /// <summary>
    /// Serializes Start and Stop so that only one connect thread and one cancellation source exist
    /// at a time.
    /// </summary>
    private readonly object _syncRoot;
    private readonly HubConnection _connection;
    private readonly ILogger _logger;
    
    /// <summary>
    /// Replaced on every Start; the CancellationToken property below assumes Start has already run.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    private Thread? _thread;
    private HeartbeatRetryPolicy? _repeatPolicy;

    /// <summary>
    /// Null until a first outcome is known. Only a "Pulse" from the hub sets true; Reconnected
    /// leaves it false until the next pulse.
    /// </summary>
    public bool? IsAlive { get; private set; }

    private CancellationToken CancellationToken => _cancellationTokenSource!.Token;

    public ServerHeartbeatMonitor(Uri serverUri, ILoggerFactory loggerFactory, ISystemWebProxy systemWebProxy)
    {
        _logger = loggerFactory.CreateLogger("Remoting.ServerHeartbeatMonitor");
        _serverUri = serverUri;
        _syncRoot = new object();
        // The same policy instance serves the initial connect loop in StartThread and the hub's
        // automatic reconnect, so both share one backoff curve.
        _repeatPolicy = new HeartbeatRetryPolicy(serverUri, systemWebProxy, _logger);
        _connection = new HubConnectionBuilder()
            .WithUrl(new Uri(serverUri, "server/heartbeat"))
            .WithAutomaticReconnect(_repeatPolicy)
            .Build();

        _connection.Reconnecting += error =>
        {
            IsAlive = false;
            LogReconnecting(_logger, _serverUri, error);
            return Task.CompletedTask;
        };

        _connection.Reconnected += connectionId =>
        {
            LogReconnected(_logger, _serverUri, connectionId, null);
            return Task.CompletedTask;
        };
        
        _connection.Closed += error =>
        {
            IsAlive = false;
            LogConnectionClosed(_logger, _serverUri, error);
            return Task.CompletedTask;
        };
            
        _connection.On("Pulse", () => { IsAlive = true; });
    }
    
    public Task Start()
    {
        // If a thread already exists, Stop runs first and re-enters this same lock, which Monitor
        // allows on the owning thread.
        lock (_syncRoot)
        {
            if (_thread != null)
                Stop().Wait(CancellationToken.None);

            _cancellationTokenSource = new CancellationTokenSource();
            _thread = new Thread(StartThread);
            _thread.Start();
        }

        // All work is synchronous or happens on the new thread, so a completed task is returned.
        return Task.CompletedTask;
    }
    
    public Task Stop()
    {
        lock (_syncRoot)
        {
            // Cancelling signals the wait handle that StartThread blocks on, so the loop ends at
            // its next wait instead of sleeping out the full backoff.
            _cancellationTokenSource!.Cancel();
            if (!_thread!.Join(TimeSpan.FromSeconds(30)))
                _thread.Interrupt();

            // Task.Wait with the 1-second token throws OperationCanceledException if StopAsync has
            // not finished within that second.
            if (_connection.State != HubConnectionState.Disconnected)
            {
                var awaiter = new CancellationTokenSource();
                awaiter.CancelAfter(1000);
                _connection.StopAsync(awaiter.Token).Wait(awaiter.Token);
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs on the dedicated thread. Attempt starts at 1, so even the first probe waits
    /// GetBackoffTime(1). The loop ends either after one successful StartAsync, when reconnects
    /// pass to the hub, or when cancellation signals the wait handle, which makes WaitOne return
    /// true.
    /// </summary>
    private void StartThread()
    {
        try
        {
            var waitHandle = CancellationToken.WaitHandle;
            var isConnected = false;
            var attempt = 1;

            while (!isConnected && !waitHandle.WaitOne(_repeatPolicy!.GetBackoffTime(attempt++)))
            {
                try
                {
                    // The TCP probe runs before StartAsync, so an unreachable host costs at most
                    // about one second rather than a full hub negotiation.
                    if (_repeatPolicy.IsHostAlive(_serverUri))
                    {
                        _connection.StartAsync(CancellationToken).Wait(CancellationToken);
                        isConnected = true;
                        LogHeartbeatConnected(_logger, _serverUri, null);
                    }
                    else
                    {
                        IsAlive = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure from StartAsync, including cancellation during the wait, is
                    // logged and the loop retries after the next, longer backoff.
                    IsAlive = false;
                    LogConnectionStartFailure(_logger, _serverUri, ex);
                }
            }
        }
        catch (Exception ex)
        {
            LogConnectionStartFailure(_logger, _serverUri, ex);
        }
    }
    
    public void Dispose()
    {
        if (_connection is IDisposable disposable)
            disposable.Dispose();
        else
            _connection?.DisposeAsync().AsTask();
        
        _cancellationTokenSource?.Dispose();
    }
    
    /// <summary>
    /// Supplies reconnect delays to the hub. It never returns null, so automatic reconnection keeps
    /// retrying until the connection is stopped.
    /// </summary>
    private class HeartbeatRetryPolicy : IRetryPolicy
    {
        private static readonly Action<ILogger, long, Uri, Exception?> LogReconnectionAttempt =
            LoggerMessage.Define<long, Uri>(
                LogLevel.Trace,
                new EventId(0, "ReconnectionAttempt"),
                "An attempt ({attempt}) to reconnect heartbeat for {serverUri}");

        private static readonly Action<ILogger, Uri, Exception?> LogRefreshingWebProxy =
            LoggerMessage.Define<Uri>(
                LogLevel.Debug,
                new EventId(0, "RefreshingWebProxy"),
                "Refreshing web proxy for {serverUri}");

        private static readonly Action<ILogger, Uri, Exception?> LogHostUnreachable =
            LoggerMessage.Define<Uri>(
                LogLevel.Debug,
                new EventId(0, "HostUnreachable"),
                "Host for {serverUri} is unreachable");

        private static readonly Action<ILogger, double, long, Exception?> LogNextRetryDelayCalculated =
            LoggerMessage.Define<double, long>(
                LogLevel.Debug,
                new EventId(0, nameof(LogNextRetryDelayCalculated)),
                "Retry delay has been calculated to {retryDelay} seconds for {attempt} attempt");

        private static readonly Action<ILogger, long, Exception?> LogNextRetryDelayCalculationFailed =
            LoggerMessage.Define<long>(
                LogLevel.Debug,
                new EventId(0, "NextRetryDelayCalculationFailed"),
                "An error occured while calculating delay for {attempt} attempt");
        
        private static readonly TimeSpan DefaultDelay = TimeSpan.FromSeconds(10);
        
        private readonly Uri _serverUrl;
        private readonly ISystemWebProxy _systemWebProxy;
        private readonly ILogger _logger;
        
        public HeartbeatRetryPolicy(Uri serverUrl, ISystemWebProxy systemWebProxy, ILogger logger)
        {
            _serverUrl = serverUrl;
            _systemWebProxy = systemWebProxy;
            _logger = logger;
        }

        /// <summary>
        /// Example: PreviousRetryCount 0 gives attempt 1 and probes the host; counts 10, 20 and so
        /// on probe again. If the host answers, the proxy is refreshed. The delay is
        /// GetBackoffTime(PreviousRetryCount), and the log reports attempt + 1 as the attempt that
        /// delay leads to.
        /// </summary>
        public TimeSpan? NextRetryDelay(RetryContext retryContext)
        {
            var attempt = 0L;
            
            try
            {
                attempt = retryContext.PreviousRetryCount + 1;
            
                LogReconnectionAttempt(_logger, attempt, _serverUrl, retryContext.RetryReason);
                if (retryContext.PreviousRetryCount % 10 == 0)
                {
                    if (IsHostAlive(_serverUrl))
                    {
                        LogRefreshingWebProxy(_logger, _serverUrl, null);
                        _systemWebProxy.Refresh();
                    }
                    else
                    {
                        LogHostUnreachable(_logger, _serverUrl, null);
                    }
                }
            
                var retryDelay = GetBackoffTime(retryContext.PreviousRetryCount);
                LogNextRetryDelayCalculated(_logger, retryDelay.TotalSeconds, attempt + 1, null);

                return retryDelay;
            }
            catch (Exception ex)
            {
                LogNextRetryDelayCalculationFailed(_logger, attempt, ex);
                // Any exception during probing, proxy refresh or delay calculation still yields a
                // fixed 10-second delay, so reconnection continues.
                return DefaultDelay;
            }
        }
        
        /// <summary>
        /// Used both here with a zero-based retry count and in StartThread with a one-based attempt
        /// counter.
        /// </summary>
        public TimeSpan GetBackoffTime(long attempt) => 
            ExponentialBackoff.Calculate(attempt, MaxBackoffTime);

        /// <summary>
        /// Reports true only if a TCP connect to the URI's host and port completes within one
        /// second. A timeout closes the client and returns false, and connection errors raised by
        /// EndConnect are caught below.
        /// </summary>
        public bool IsHostAlive(Uri serverUri)
        {
            try
            {
                using var client = new TcpClient();
                
                var host = serverUri.Host;
                var port = serverUri.Port;
                var result = client.BeginConnect(host, port, null, null);
                var waitHandle = result.AsyncWaitHandle;
                
                try
                {
                    if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1), false))
                    {
                        client.Close();
                        return false;
                    }
            
                    client.EndConnect(result);
                }
                finally
                {
                    waitHandle.Close();
                }

                return true;
            }
            catch (SocketException ex)
            {
                // For this socket error code, the host is resolved twice and both address lists
                // are logged at debug level before the ping failure is logged.
                if (ex.ErrorCode == 11_001)
                {
                    var resolvedBefore = ResolveIpAddresses(serverUri.Host);
                    
                    var resolvedAfter = ResolveIpAddresses(serverUri.Host);

                    _logger.LogDebug("Resolved before timeout change: " + FormatAddresses(resolvedBefore) + ", after: " + FormatAddresses(resolvedAfter));
                }
            
                LogPingFailed(_logger, serverUri, ex);
                return false;
            }
            catch (Exception ex)
            {
                LogPingFailed(_logger, serverUri, ex);
                return false;
            }
        }
        
        private string FormatAddresses(System.Net.IPAddress[]? addresses) =>
            addresses == null || addresses.Length == 0
                ? "Unknown"
                : string.Join(";", addresses.Select(x => x.ToString()));
        
        /// <summary>
        /// Returns null when DNS lookup throws, which FormatAddresses prints as "Unknown".
        /// </summary>
        private System.Net.IPAddress[]? ResolveIpAddresses(string host)
        {
            try
            {
                return System.Net.Dns.GetHostEntry(host).AddressList;
            }
            catch
            {
                // ignored
            }

            return null;
        }
    }
}
