/*
 * Reacts only to suspend and resume. Both tell the synchronization observer that the process is
 * paused. A resume also resets the server monitor and tells the remote event-streams monitor that
 * the current user's streams changed.
 */
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization;
using Microsoft.Extensions.Logging;

namespace TaskManager.Local.Api.Infrastructure.PowerEvents.Handlers;

class StateSynchronizationPowerEventsHandler : IHandlePowerEvent
{
    private readonly IUserProfilesService _profilesService;
    private readonly IObserveRemoteEventsStreams<Id<User>> _remoteEventsStreamsMonitor;
    private readonly IObserveSynchronizationProcess _synchronizationProcessObserver;
    private readonly ILoggerFactory _loggerFactory;

    public StateSynchronizationPowerEventsHandler(
        IUserProfilesService profilesService,
        IObserveRemoteEventsStreams<Id<User>> remoteEventsStreamsMonitor,
        IObserveSynchronizationProcess synchronizationProcessObserver,
        ILoggerFactory loggerFactory)
    {
        _profilesService = profilesService;
        _remoteEventsStreamsMonitor = remoteEventsStreamsMonitor;
        _synchronizationProcessObserver = synchronizationProcessObserver;
        _loggerFactory = loggerFactory;
    }

    public void Handle(PowerEvent powerEvent)
    {
        if (powerEvent != PowerEvent.Resume && powerEvent != PowerEvent.Suspend)
            return;

        // Reached for both Suspend and Resume, so a resume also reports a pause before anything
        // else runs.
        _synchronizationProcessObserver.Paused();

        if (powerEvent != PowerEvent.Resume)
            return;

        var p = _profilesService.GetCurrentUserProfile();
        // With no current profile nothing further runs, although the pause has already been
        // reported.
        if (p == null)
            return;

        ServerMonitor.Reset(_loggerFactory);
        _remoteEventsStreamsMonitor.NotifyChanged(p.UserId);
    }
}
