/*
 * Pushes a user's synchronization status to their SignalR clients when a
 * synchronization-availability message arrives. The base handler supplies the user's profile.
 * Process combines the profile's credential and sync flags with the remote events server's online
 * state, then makes one StatusChanged call to that user's connections.
 */
using Autofac;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.Messaging;
using TaskManager.Infrastructure.Messaging;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization;

namespace TaskManager.Infrastructure.PushNotifications.UserProfileNotifications;

public class SynchronizationAvailabilityChangedMessageHandler : UserScopedMessageHandler<SynchronizationAvailabilityChangedMessage>
{
    private readonly IHubContext<SynchronizationNotificationsHub, ISynchronizationStatusNotifications> _notificationsHub;
    private readonly IMonitorRemoteEventsServer _remoteEventsServerMonitor;

    public SynchronizationAvailabilityChangedMessageHandler(ILifetimeScope rootScope, IUserProfilesService profiles, ILoggerFactory loggerFactory, IHubContext<SynchronizationNotificationsHub, ISynchronizationStatusNotifications> notificationsHub, IMonitorRemoteEventsServer remoteEventsServerMonitor)
        : base(rootScope, profiles, loggerFactory)
    {
        _notificationsHub = notificationsHub;
        _remoteEventsServerMonitor = remoteEventsServerMonitor;
    }

    protected override void Process(UserProfile userProfile, SynchronizationAvailabilityChangedMessage message)
    {
        // The profile's user id, as a string, must equal the message's UserId; a message for any
        // other user is dropped without sending anything.
        if (userProfile.UserId.Value.ToString() != message.UserId)
            return;

        // Blocks on the monitor's task; the result is a nullable bool, where null means the state
        // is unknown.
        var isOnline = _remoteEventsServerMonitor.IsOnline().Result;

        // With no credentials or sync disabled, an unknown state is reported as offline. Otherwise
        // null stays null here and is reported as offline below.
        if ((!userProfile.HasCredentials || !userProfile.HasSynchronizationEnabled) && !isOnline.HasValue)
            isOnline = false;

        // HasOldAppVersion is the negation of HasSynchronizationEnabled, so a profile with sync
        // disabled is flagged that way.
        _notificationsHub.Clients.User(message.UserId).StatusChanged(new SynchronizationStatus
        {
            HasCredentials = userProfile.HasCredentials,
            HasOldAppVersion = !userProfile.HasSynchronizationEnabled,
            IsOnline = isOnline ?? false,
        });
    }
}
