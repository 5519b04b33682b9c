/*
 * Keeps one remote events stream monitor per eligible logged-in user, reconciling them on a
 * background thread every five seconds. Each pass starts monitors for users with credentials and
 * an upgraded schema. It removes disconnected monitors so a later pass recreates them, and it
 * stops monitors whose user logged out or lost credentials. The concurrent dictionary of monitors
 * is shared by the worker thread and Stop. Newly started monitors and every accepted event trigger
 * NotifyChanged for that user. Start and Stop serialize on one lock, and Stop cancels the token
 * before joining the thread.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Remoting;

public class UserProfilesRemoteEventsStreamMonitor
{
    /// <summary>
    /// Guards _monitorThread so Start and Stop never create or join threads concurrently.
    /// </summary>
    private readonly object _syncRoot;
    private Thread? _monitorThread;
    private readonly IUserProfilesService _userProfilesService;
    private readonly IObserveRemoteEventsStreams<Id<User>> _remoteEventsStreamsObserver;
    private readonly ConcurrentDictionary<Id<User>, RemoteEventsStreamMonitor> _usersStreamsMonitors;
    /// <summary>
    /// Created once and cancelled by Stop; its wait handle doubles as the five-second pause in Run.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource;
    private readonly ILogger _logger;
    private readonly ICreateRemoteEventsStreamMonitor _remoteEventsStreamMonitorFactory;
    /// <summary>
    /// Lets the first pass run at once instead of waiting five seconds.
    /// </summary>
    private bool _isFirstRun;

    public UserProfilesRemoteEventsStreamMonitor(
        IUserProfilesService userProfilesService,
        ICreateRemoteEventsStreamMonitor remoteEventsStreamMonitorFactory,
        IObserveRemoteEventsStreams<Id<User>> remoteEventsStreamsObserver,
        ILoggerFactory loggerFactory)
    {
        _syncRoot = new object();
        _userProfilesService = userProfilesService;
        _remoteEventsStreamsObserver = remoteEventsStreamsObserver;
        _usersStreamsMonitors = new ConcurrentDictionary<Id<User>, RemoteEventsStreamMonitor>();
        _cancellationTokenSource = new CancellationTokenSource();
        _isFirstRun = true;
        _remoteEventsStreamMonitorFactory = remoteEventsStreamMonitorFactory;
        _logger = loggerFactory.CreateLogger(typeof(UserProfilesRemoteEventsStreamMonitor).Name);
    }

    public void Start()
    {
        _logger.LogTrace("Received users remote events streams monitor start command");

        lock (_syncRoot)
        {
            _logger.LogTrace("Starting monitor");

            if (_monitorThread != null)
            {
                _logger.LogWarning("Monitor already running, stopping it first");

                // Calling Stop inside the lock works because lock is reentrant on the same thread.
                Stop();
            }

            _logger.LogDebug("Creating thread");
            _monitorThread = new Thread(Run);
            _logger.LogDebug("Thread created");
            _logger.LogTrace("Starting thread");

            _monitorThread.Start();
        }

        _logger.LogInformation("Users remote events streams monitor started");
    }

    public void Stop()
    {
        _logger.LogTrace("Received users remote events streams monitor stop command");

        lock (_syncRoot)
        {
            _logger.LogTrace("Stopping monitor");

            if (_monitorThread == null)
            {
                _logger.LogWarning("Worker already stopped");

                return;
            }

            _logger.LogDebug("Setting cancellation token");

            // Cancelling first makes Run's pending wait return true, so the loop ends after its
            // current pass.
            _cancellationTokenSource.Cancel();

            foreach (var monitor in _usersStreamsMonitors.Values)
            {
                _logger.LogTrace("Stopping user monitor");

                try
                {
                    // Each monitor is unsubscribed before it stops, so events raised during
                    // shutdown no longer notify the observer. A failure is logged, and the
                    // remaining monitors still get stopped.
                    monitor.EventsAccepted -= OnEventsAccepted;
                    monitor.StopAsync().Wait();
                }
                catch(Exception ex)
                {
                    _logger.LogWarning(ex, "Error while stopping user events stream monitor");
                }
            }

            _logger.LogDebug("Joining thread");

            // If the thread has not ended after 30 seconds, Interrupt raises
            // ThreadInterruptedException only when it is blocked in a wait, sleep or join. It does
            // not force it to end.
            if (!_monitorThread.Join(TimeSpan.FromSeconds(30)))
            {
                _logger.LogWarning("Thread didn't gracefully join, aborting");

                _monitorThread.Interrupt();
            }

            _monitorThread = null;
        }

        _logger.LogInformation("Synchronization worker stopped");
    }

    private void Run()
    {
        // The first pass skips the wait. After that, WaitOne blocks up to five seconds and returns
        // true once the token is cancelled. For example, a pass taking 1 s starts the next one
        // about 6 s after the previous start.
        while (_isFirstRun || !_cancellationTokenSource.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(5)))
        {
            _isFirstRun = false;

            try
            {
                // ToDictionary throws on a duplicate UserId. The outer catch logs that, and the
                // whole pass is skipped.
                var loggedInUsers = _userProfilesService
                    .GetLoggedInUsers()
                    .ToDictionary(
                        x => x.UserId,
                        x => x);

                foreach (var user in loggedInUsers.Values)
                {
                    try
                    {
                        // Such users get no new monitor here. Removal of existing ones depends
                        // only on login and credentials in the second loop.
                        if (!user.HasCredentials || !user.HasSchemaUpgraded)
                        {
                            continue;
                        }

                        RemoteEventsStreamMonitor? monitor = null;

                        if (!_usersStreamsMonitors.TryGetValue(user.UserId, out monitor))
                        {
                            monitor = _remoteEventsStreamMonitorFactory.Create(user.UserId);
                            // The handler is attached before starting, so events arriving right
                            // after start reach the observer. The monitor is stored and announced
                            // only if StartAsync reports true; otherwise the next pass tries
                            // again.
                            monitor.EventsAccepted += OnEventsAccepted;

                            if (monitor.StartAsync().Result)
                            {
                                _usersStreamsMonitors.TryAdd(user.UserId, monitor);
                                _remoteEventsStreamsObserver.NotifyChanged(user.UserId);
                            }
                        }
                        else if (monitor.IsDisconnected)
                        {
                            // A dropped disconnected monitor is replaced on a later pass, so
                            // reconnection takes at least one interval.
                            monitor.EventsAccepted -= OnEventsAccepted;
                            monitor.StopAsync().Wait();
                            _usersStreamsMonitors.TryRemove(user.UserId, out var _);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, ex.Message);
                    }
                }

                // ConcurrentDictionary allows removals while it is being enumerated, so TryRemove
                // inside this loop does not throw.
                foreach (var storedMonitor in _usersStreamsMonitors)
                {
                    try
                    {
                        // A user who is no longer logged in leaves user null, which sends the
                        // monitor down the stop path.
                        loggedInUsers.TryGetValue(storedMonitor.Key, out var user);

                        if (user == null || !user.HasCredentials)
                        {
                            storedMonitor.Value.EventsAccepted -= OnEventsAccepted;
                            storedMonitor.Value.StopAsync().Wait();
                            _usersStreamsMonitors.TryRemove(storedMonitor.Key, out var _);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, ex.Message);
            }
        }
    }

    /// <summary>
    /// Uses the user id from the event args, not the sender, to pick which stream changed.
    /// </summary>
    private void OnEventsAccepted(object? sender, EventsStreamChangedArgs e)
    {
        _remoteEventsStreamsObserver.NotifyChanged(e.UserId);
    }
}
