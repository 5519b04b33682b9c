/*
 * Outgoing-request handler that adds the X-Ping-Instance-Id header, taking the value from the user
 * profile that GetUserProfile reads off the request.
 */
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Infrastructure.Auth;

public class AppendInstanceIdHttpMessageHandler : DelegatingHandler
{
    private const string HeaderName = "X-Ping-Instance-Id";

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        var userProfile = request.GetUserProfile();
        // With no profile, or a header already present, the request goes on unchanged.
        if (userProfile != null && !request.Headers.Contains(HeaderName))
        {
            request.Headers.Add(HeaderName, userProfile.InstanceId);
        }

        return base.SendAsync(request, cancellationToken);
    }
}
