/*
 * Adds the user's bearer credentials to outgoing requests and retries once after a 401. If the
 * request carries a profile with credentials and has no Authorization header, an expired profile
 * is first re-read from IUserProfilesService, which may hold newer tokens, and its token type and
 * token become the header. On a 401 response, the handler asks IRefreshUserAccessToken for a
 * token, giving it the token it sent, and sets the header if one comes back. It then sends the
 * same request again whether or not a token was returned.
 */
using System.Net;
using System.Net.Http.Headers;
using Microsoft.Net.Http.Headers;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Infrastructure.Auth;

public class UserAuthorizationHttpMessageHandler : DelegatingHandler
{
    private readonly IRefreshUserAccessToken _refreshUserAccessToken;
    private readonly IUserProfilesService _userProfilesService;

    public UserAuthorizationHttpMessageHandler(
        IRefreshUserAccessToken refreshUserAccessToken,
        IUserProfilesService userProfilesService)
    {
        _refreshUserAccessToken = refreshUserAccessToken;
        _userProfilesService = userProfilesService;
    }

    /// <summary>
    /// Protected variant that hands an explicit inner handler to DelegatingHandler; only derived
    /// types can call it.
    /// </summary>
    protected UserAuthorizationHttpMessageHandler(
        HttpMessageHandler innerHandler,
        IRefreshUserAccessToken refreshUserAccessToken,
        IUserProfilesService userProfilesService)
        : base(innerHandler)
    {
        _refreshUserAccessToken = refreshUserAccessToken;
        _userProfilesService = userProfilesService;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        var userProfile = request.GetUserProfile();
        if (userProfile is not null && 
            userProfile.HasCredentials && 
            request.Headers.Authorization is null)
        {
            // Example: ExpiresAt 10:00 and ApplicationTime.UtcNow 10:05 trigger a re-read; the
            // re-read profile may be null or have no credentials, in which case no header is
            // added.
            if (userProfile.ExpiresAt < ApplicationTime.UtcNow)
            {
                userProfile = RefreshUserProfile(userProfile);
            }
                
            if (userProfile is not null && userProfile.HasCredentials)
            {
                request.Headers.Authorization =
                    new AuthenticationHeaderValue(
                        userProfile.TokenType, 
                        userProfile.AccessToken);
            }
        }
                
        var response = await base.SendAsync(request, cancellationToken);
        // Runs even when the caller set its own Authorization header, as long as a profile was
        // found. The profile's current token is passed so the refresh service can tell whether
        // another caller already replaced it.
        if (response.StatusCode == HttpStatusCode.Unauthorized && userProfile is not null)
        {
            var accessToken =
                await _refreshUserAccessToken.TryRefresh(userProfile.UserId, userProfile.AccessToken, cancellationToken);
            if (accessToken is not null)
            {
                request.Headers.Authorization = 
                    new AuthenticationHeaderValue(userProfile.TokenType, accessToken);
            }
            
            response = await base.SendAsync(request, cancellationToken);
        }

        return response;
    }

    /// <summary>
    /// Only re-reads the stored profile; it does not call the refresh service itself.
    /// </summary>
    private UserProfile RefreshUserProfile(UserProfile profile) => 
        _userProfilesService.GetByUserId(profile.UserId);
}
