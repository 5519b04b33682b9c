/*
 * Passes each request on unchanged. When the response is 403 Forbidden and the request carries a
 * user profile, it revokes that profile's access token through IRevokeUserAccessToken. Requests
 * without a profile are not revoked. The response is returned as it is after any revocation, so
 * callers still see the 403.
 */
using System.Net;
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Infrastructure.Auth;

public class RevokeForbiddenAccessTokenHttpMessageHandler : DelegatingHandler
{
    private readonly IRevokeUserAccessToken _revokeUserAccessToken;

    public RevokeForbiddenAccessTokenHttpMessageHandler(IRevokeUserAccessToken revokeUserAccessToken)
    {
        _revokeUserAccessToken = revokeUserAccessToken;
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        var response = await base.SendAsync(request, cancellationToken);
        if (response.StatusCode == HttpStatusCode.Forbidden)
        {
            var userProfile = request.GetUserProfile();
            if (userProfile is not null)
            {
                await _revokeUserAccessToken.Revoke(
                    userProfile.UserId, 
                    userProfile.AccessToken, 
                    cancellationToken);
            }
        }

        return response;
    }
}
