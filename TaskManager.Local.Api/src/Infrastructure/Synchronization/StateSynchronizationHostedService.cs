/*
 * Runs state synchronization on a dedicated thread that the host starts and stops. In Run, the
 * thread waits in CanRun on a stop token, a first-run event and the trigger signals, and
 * synchronizes the current user on each wake other than stop. PerformUserSynchronization repeats
 * passes while the synchronizer reports pending updates; each pass uses a fresh scope for the
 * reloaded profile, and all passes share one correlation token. StartAsync and StopAsync serialize
 * on a lock. A stop cancels the token at once and, through a registration, the termination token
 * fifteen seconds later.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Extensions.Logging;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization;

namespace TaskManager.Local.Api.Infrastructure.Synchronization;

public class StateSynchronizationHostedService : IHostedService
{
    private readonly object _syncRoot = new();
    private readonly IMonitorRemoteEventsServer _remoteEventsServerMonitor;
    private readonly IUserProfilesService _userProfilesService;
    private readonly ICreateSynchronizationScope _synchronizationScopeFactory;
    private readonly ILogger _logger;
    /// <summary>
    /// Created signalled and set again on every start. The first WaitAny that finds it returns
    /// index 1 and resets it, so one pass runs without any trigger.
    /// </summary>
    private readonly AutoResetEvent _firstRun;
    private readonly TimeSpan _waitTimeout;
    private readonly ITriggerSynchronization _synchronizationTriggers;
    /// <summary>
    /// Replaced on every start. Run reads this field on each iteration rather than keeping one
    /// token, so it always sees the current source.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    private bool _isFirstRun;
    private WaitHandle[] _synchronizationWaitHandles;
    private Thread? _synchronizationThread;
    private CancellationTokenRegistration _terminationTokenRegistration;
    /// <summary>
    /// Cancelled fifteen seconds after the stop token, which gives a running pass a grace period
    /// before this second token fires.
    /// </summary>
    private CancellationTokenSource _terminationTokenSource;
    
    public StateSynchronizationHostedService(
        ILoggerFactory loggerFactory,
        ITriggerSynchronization synchronizationTriggers,
        IMonitorRemoteEventsServer remoteEventsServerMonitor,
        IUserProfilesService userProfilesService,
        ICreateSynchronizationScope synchronizationScopeFactory)
    {
        _logger = CreateLogger(loggerFactory);
        _waitTimeout = TimeSpan.FromMinutes(2);
        
        _remoteEventsServerMonitor = remoteEventsServerMonitor;
        _userProfilesService = userProfilesService;
        _synchronizationScopeFactory = synchronizationScopeFactory;
        
        _isFirstRun = true;
        _firstRun = new AutoResetEvent(true);
        
        _cancellationTokenSource = new CancellationTokenSource();

        // The order is fixed: index 0 is the stop token's handle and index 1 is _firstRun,
        // followed by the trigger signals with duplicates dropped. CanRun relies on index 0 being
        // the stop handle.
        _synchronizationWaitHandles = new[]
            {
                _cancellationTokenSource.Token.WaitHandle,
                _firstRun
            }
            .Union(synchronizationTriggers.SynchronizationSignals).ToArray();
        
        _synchronizationTriggers = synchronizationTriggers;
    }

    private static ILogger CreateLogger(ILoggerFactory loggerFactory)
    {
        return loggerFactory.CreateLogger("Synchronization.Host");
    }

    /// <summary>
    /// Runs on the thread pool under _syncRoot, so a concurrent start or stop waits until the
    /// thread has been replaced. Any running thread is first stopped the same way StopAsync does
    /// it.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        return Task.Run(() =>
                        {
                            Log.StartingHostedService(_logger, null);

                            lock (_syncRoot)
                            {
                                if (_synchronizationThread != null)
                                {
                                    Log.HostedServiceAlreadyRunning(_logger, null);
                                    _cancellationTokenSource.Cancel();

                                    if (!_synchronizationThread.Join(TimeSpan.FromSeconds(15)))
                                    {
                                        Log.ThreadJoinTimeout(_logger, null);
                                        _synchronizationThread.Interrupt();
                                    }
                                }

                                // The thread is created here but started only after the new
                                // sources and handles exist, so Run sees them from its first
                                // iteration.
                                _synchronizationThread = new Thread(Run);
                                
                                _firstRun.Set();
                                
                                _cancellationTokenSource?.Dispose();
                                _terminationTokenSource?.Dispose();
                                _terminationTokenRegistration.Dispose();
                                _cancellationTokenSource = new CancellationTokenSource();
                                _terminationTokenSource = new CancellationTokenSource();

                                // The lambda reads the termination field when it runs. Example: if
                                // StopAsync cancels at t=0, a running pass sees its stop token at
                                // once and its termination token at t=15s.
                                _terminationTokenRegistration = _cancellationTokenSource.Token.Register(() =>
                                                                                                       {
                                                                                                           _terminationTokenSource.CancelAfter(TimeSpan.FromSeconds(15));
                                                                                                       });

                                // Rebuilt because its first entry must be the new stop token's
                                // handle; the old entry belonged to the disposed source.
                                _synchronizationWaitHandles = new[]
                                                                  {
                                                                      _cancellationTokenSource.Token.WaitHandle,
                                                                      _firstRun
                                                                  }
                                                                  .Union(_synchronizationTriggers.SynchronizationSignals).ToArray();

                                _synchronizationThread.Start();
                            }

                            Log.HostedServiceStarted(_logger, null);
                        }, cancellationToken);
    }

    /// <summary>
    /// Cancels the stop token and waits up to fifteen seconds for the thread to leave Run,
    /// interrupting it otherwise. If no thread is running, it only logs.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.Run(() =>
                        {
                            Log.StopSignalReceived(_logger, null);

                            lock (_syncRoot)
                            {
                                if (_synchronizationThread == null)
                                {
                                    Log.HostedServiceAlreadyStopped(_logger, null);
                                    return;
                                }

                                _cancellationTokenSource.Cancel();

                                if (!_synchronizationThread.Join(TimeSpan.FromSeconds(15)))
                                {
                                    Log.ThreadJoinTimeout(_logger, null);
                                    _synchronizationThread.Interrupt();
                                }

                                // Clearing the field lets the next start skip the stop-first path.
                                _synchronizationThread = null;
                            }

                            Log.HostedServiceStopped(_logger, null);
                        }, cancellationToken);
    }

    /// <summary>
    /// A missing user or an exception skips to the next wait without ending the thread. Only CanRun
    /// returning false or a cancelled stop token ends the loop.
    /// </summary>
    private void Run()
    {
        while (CanRun())
        {
            try
            {
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                using var jobTrace = ActivityScope.Start("execute-job");

                {
                    Log.PerformingJobAction(_logger, null);

                    var cancellationToken = _cancellationTokenSource.Token;
                    var userId = _userProfilesService.GetCurrentUserProfile()?.UserId;

                    if (userId == null)
                    {
                        Log.NoCurrentUserFound(_logger, null);
                        continue;
                    }

                    using var synchronizationTrace = ActivityScope.Start("state-synchronization");

                    PerformUserSynchronization(userId.Value, cancellationToken);
                }
            }
            catch (Exception exc)
            {
                Log.JobExecutionError(_logger, exc);
            }
        }
    }

    /// <summary>
    /// After the first call, this waits up to two minutes. Stop at index 0 wins over any trigger
    /// signalled with it. A timeout returns WaitHandle.WaitTimeout, which is not 0, so the job runs
    /// again.
    /// </summary>
    private bool CanRun()
    {
        if (_isFirstRun)
        {
            _isFirstRun = false;
            return true;
        }

        var waitHandles = GetWaitHandles();
        var waitResult = WaitHandle.WaitAny(waitHandles, _waitTimeout);
        _logger.LogTrace("Wait finished with result: {waitResult}", waitResult);

        var cancellationWaitHandleIndex = 0; // the _cancellationTokenSource.Token.WaitHandle
        return waitResult != cancellationWaitHandleIndex;
    }

    /// <summary>
    /// Each pass reloads the profile, so a missing or unmigrated profile ends the loop. The change
    /// recorded on the first pass is marked finished only after a pass that is no longer pending.
    /// Exceptions are logged and end only this call.
    /// </summary>
    private void PerformUserSynchronization(Id<User> userId, CancellationToken cancellationToken)
    {
        var updatesPending = true;

        try
        {
            IStateChangeCorrelationToken? synchronizationSpanCorrelation = null;

            while (updatesPending)
            {
                _logger.LogTrace("Performing synchronization for user: {userId}", userId.Value);

                // A cancelled stop token is only logged here. Passes continue until the
                // synchronizer stops returning UpdatesPending, a profile check fails or an
                // exception is thrown.
                if (cancellationToken.IsCancellationRequested)
                {
                    _logger.LogTrace("Cancellation requested");
                }

                var userProfile = _userProfilesService.GetByUserId(userId);

                if (userProfile == null)
                {
                    _logger.LogWarning("User profile not found for user: {userId}", userId.Value);
                    return;
                }

                if (!userProfile.HasSchemaUpgraded)
                {
                    _logger.LogInformation("User profile not migrated: {userId}", userId.Value);
                    return;
                }

                using var synchronizationScope = _synchronizationScopeFactory.Create(userProfile);

                var broadcaster = synchronizationScope.GetStatusBroadcaster();
                var stateChangeLog = synchronizationScope.GetStateChangesLog();

                {
                    // Blocks on the online check. The broadcast of reachability, credentials and
                    // the disabled flag is repeated on every pass.
                    var isServerOnline = _remoteEventsServerMonitor.IsOnline().Result;
                    var hasCredentials = userProfile.HasCredentials;
                    var isSynchronizationDisabled = !userProfile.HasSynchronizationEnabled;

                    broadcaster.Broadcast(isServerOnline, hasCredentials, isSynchronizationDisabled);
                }

                // Recorded once per call, so repeated passes share the same correlation value in
                // logs and in the change log.
                if (synchronizationSpanCorrelation == null)
                {
                    synchronizationSpanCorrelation = stateChangeLog.RecordChangeForUser(userProfile.UserId, "state-synchronization");
                }

                using var changeScope = _logger.BeginCorrelationScope(synchronizationSpanCorrelation.ToString());

                var synchronizer = synchronizationScope.GetStateSynchronizer();

                _logger.LogTrace("Executing state synchronization");
                

                var terminationCancellationToken = _terminationTokenSource.Token;
                {
                    // The context carries both the stop token and the termination token. It is
                    // registered as a logout observer for this pass only.
                    using var context = new StateSynchronizationContext(cancellationToken,
                                                                  terminationCancellationToken,
                                                                  synchronizationSpanCorrelation,
                                                                  userProfile.UserId);
                    

                    _userProfilesService.RegisterUserLogoutObserver(userId, context);
                    try
                    {
                        var synchronizationResult = synchronizer.PerformSynchronization(context);
                        
                        updatesPending = synchronizationResult.State == SynchronizationState.UpdatesPending;

                        if (synchronizationResult.UserHasBeenInitialized)
                        {
                            _userProfilesService.MarkAsInitialized(userProfile);
                        }

                        if (updatesPending)
                        {
                            // A pending result with a cancelled context but no termination yet
                            // waits up to 100 ms on the termination handle. Example: after a stop
                            // at t=0, while the synchronizer keeps returning pending, passes
                            // repeat with these pauses until termination fires at t=15s; after
                            // that they follow without a pause.
                            var isPartialSynchronization = context.IsCancellationRequested;
                            var isFullSynchronization = terminationCancellationToken.IsCancellationRequested;

                            if (isPartialSynchronization && !isFullSynchronization)
                            {
                                // giving a moment for a synchronization termination request 
                                terminationCancellationToken.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(100));
                            }

                            // This skips MarkChangeFinished. The finally block still unregisters
                            // the observer, and the pass's scope is disposed before the next pass.
                            continue;
                        }

                        stateChangeLog.MarkChangeFinished(userId, synchronizationSpanCorrelation);
                    }
                    finally
                    {
                        _userProfilesService.UnregisterUserLogoutObserver(userId, context);
                    }
                }
            }
        }
        catch (Exception exc)
        {
            _logger.LogError(exc, "Synchronization error for user: {userId}", userId.Value);
        }
    }

    /// <summary>
    /// Returns the array built by the latest start.
    /// </summary>
    private WaitHandle[] GetWaitHandles()
    {
        return _synchronizationWaitHandles;
    }

    private static class Log
    {
        public static readonly Action<ILogger, Exception?> StartingHostedService =
            LoggerMessage.Define(LogLevel.Trace, new EventId(0, "HostedServiceStarting"), "Starting hosted service");

        public static readonly Action<ILogger, Exception?> HostedServiceAlreadyRunning =
            LoggerMessage.Define(LogLevel.Debug, new EventId(0, "HostedServiceAlreadyRunning"), "Hosted service already running, stopping it first");

        public static readonly Action<ILogger, Exception?> HostedServiceStarted =
            LoggerMessage.Define(LogLevel.Trace, new EventId(0, "HostedServiceStarted"), "Hosted service started");

        public static readonly Action<ILogger, Exception?> StopSignalReceived =
            LoggerMessage.Define(LogLevel.Trace, new EventId(0, "StopSignalReceived"), "Received hosted service stop command");

        public static readonly Action<ILogger, Exception?> HostedServiceAlreadyStopped =
            LoggerMessage.Define(LogLevel.Debug, new EventId(0, "HostedServiceAlreadyStopped"), "Hosted service already stopped");

        public static readonly Action<ILogger, Exception?> ThreadJoinTimeout =
            LoggerMessage.Define(LogLevel.Warning, new EventId(0, "ThreadJoinTimeout"), "Thread didn't gracefully join, aborting");

        public static readonly Action<ILogger, Exception?> HostedServiceStopped =
            LoggerMessage.Define(LogLevel.Trace, new EventId(0, "HostedServiceStopped"), "Hosted service stopped");

        public static readonly Action<ILogger, Exception?> PerformingJobAction =
            LoggerMessage.Define(LogLevel.Trace, new EventId(0, "PerformingJobAction"), "Performing job action");

        public static readonly Action<ILogger, Exception?> JobExecutionError =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, "JobExecutionError"), "An error occured while executing job");

        public static readonly Action<ILogger, Exception?> NoCurrentUserFound =
            LoggerMessage.Define(LogLevel.Debug, new EventId(0, "NoCurrentUserFound"), "No current user found, returning");
    }
}
