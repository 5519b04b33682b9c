/*
 * Keeps a SignalR connection to the notifications/eventsStreams hub for one user and turns its
 * signals into EventsAccepted events. The hub gets its access token from the user's stored
 * profile, refreshed when expired. Its HTTP requests pass through a handler that attaches that
 * profile. EventsAccepted fires on each server EventsAccepted message, after each automatic
 * reconnect, and when the connection closes while the server is not reported online. StartAsync
 * connects only when the server monitor reports the server online.
 */
using JetBrains.Annotations;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.Net.Http;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Net.Http.Headers;

namespace TaskManager.Infrastructure.Remoting;

public class RemoteEventsStreamMonitor
{
    private readonly IMonitorRemoteEventsServer _remoteEventsServerMonitor;
    private readonly Id<User> _userId;
    private readonly IRefreshUserAccessToken _refreshUserAccessToken;
    private readonly HubConnection _connection;
    private readonly CancellationTokenSource _cancellationTokenSource;
    
    public RemoteEventsStreamMonitor([NotNull] IConfigureRemoteEventStreams remoteEventStreamsConfiguration, 
        [NotNull] IMonitorRemoteEventsServer remoteEventsServerMonitor, 
        [NotNull] IUserProfilesService userProfilesService, 
        Id<User> userId, IRefreshUserAccessToken refreshUserAccessToken)
    {
        _remoteEventsServerMonitor = remoteEventsServerMonitor;
        _userId = userId;
        _refreshUserAccessToken = refreshUserAccessToken;
        _connection = new HubConnectionBuilder()
            .WithUrl(remoteEventStreamsConfiguration.BaseAddress + "notifications/eventsStreams", 
                options =>
                {
                    options.AccessTokenProvider = async () =>
                    {
                        // The profile is looked up again on every token request; without a profile
                        // no token is supplied.
                        UserProfile? userProfile = userProfilesService.GetByUserId(userId);
                        if (userProfile == null)
                        {
                            return null;
                        }
                            
                        string accessToken = userProfile.AccessToken!;
                        // A token past ExpiresAt is replaced by the result of TryRefresh before it
                        // is handed to the connection.
                        if (userProfile.ExpiresAt < ApplicationTime.UtcNow)
                        {
                            accessToken = (await _refreshUserAccessToken.TryRefresh(userId, accessToken))!;
                        }
                            
                        return accessToken;
                    };

                    options.HttpMessageHandlerFactory = x =>
                    {
                        // The profile is read when SignalR builds the handler and stays fixed for
                        // that handler.
                        var userProfile = userProfilesService.GetByUserId(userId);
                        return new ScopedUserAuthorizationHttpMessageHandler(x, userProfile,refreshUserAccessToken, userProfilesService);
                    };
                })
            .WithAutomaticReconnect()
            .Build();

        // Messages sent while disconnected were not received, so listeners are told to check again
        // after a reconnect.
        _connection.Reconnected += connectionId =>
        {
            EventsAccepted?.Invoke(this, new EventsStreamChangedArgs(_userId));
            return Task.CompletedTask;
        };
        
        _connection.Closed += async error =>
        {
            // A null online status counts as offline here.
            if (!(await remoteEventsServerMonitor.IsOnline()).GetValueOrDefault())
            {
                // notify change to refresh offline status
                EventsAccepted?.Invoke(this, new EventsStreamChangedArgs(_userId));
            }
            
            // Set once the connection closes; this class does not clear it.
            IsDisconnected = true;
        };
        
        _connection.On("EventsAccepted", () =>
        {
            EventsAccepted?.Invoke(this, new EventsStreamChangedArgs(_userId));
        });

        _cancellationTokenSource = new CancellationTokenSource();
    }

    public bool IsDisconnected { get; private set; }
    
    public event EventHandler<EventsStreamChangedArgs>? EventsAccepted;
    
    /// <summary>
    /// Returns true only when the server is reported online and the connection starts; a false or
    /// null status, or any exception during the check or the start, gives false.
    /// </summary>
    public async Task<bool> StartAsync()
    {
        try
        {
            if ((await _remoteEventsServerMonitor.IsOnline()).GetValueOrDefault())
            {
                await _connection.StartAsync(_cancellationTokenSource.Token);
                return true;
            }
        }
        catch (Exception)
        {
        }
        
        return false;
    }

    public Task StopAsync()
    {
        // The token was passed only to StartAsync, so cancelling it aborts a start still in
        // progress before the connection is stopped.
        _cancellationTokenSource.Cancel();
        return _connection.StopAsync();
    }
    
    /// <summary>
    /// Sets the captured profile only on requests that carry none, then defers to
    /// UserAuthorizationHttpMessageHandler.
    /// </summary>
    private class ScopedUserAuthorizationHttpMessageHandler(HttpMessageHandler innerHandler,
        UserProfile? userProfile, 
        IRefreshUserAccessToken refreshUserAccessToken,
        IUserProfilesService userProfilesService)
        : UserAuthorizationHttpMessageHandler(innerHandler, refreshUserAccessToken, userProfilesService)
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, 
            CancellationToken cancellationToken)
        {
            if (request.GetUserProfile() == null)
            {
                request.SetUserProfile(userProfile);
            }
            
            return base.SendAsync(request, cancellationToken);
        }
    }
}
