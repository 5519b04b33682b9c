/*
 * Outgoing-request handler that stamps each request with the application name read from
 * configuration, sending it in the X-Ping-Client-Name header.
 */
using Microsoft.Extensions.Configuration;

namespace TaskManager.Infrastructure.Auth;

public class AppendApplicationNameHttpMessageHandler : DelegatingHandler
{
    private readonly string _applicationName;

    public AppendApplicationNameHttpMessageHandler(IConfiguration configuration)
    {
        // With no configuration, or no "application:name" key, the name stays null and SendAsync
        // passes requests through untouched.
        if (configuration != null)
        {
            _applicationName = configuration.GetValue<string>("application:name");
        }
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        // A header already set by the caller wins; it is neither replaced nor duplicated.
        if (_applicationName != null && !request.Headers.Contains("X-Ping-Client-Name"))
        {
            request.Headers.Add("X-Ping-Client-Name", _applicationName);
        }

        return base.SendAsync(request, cancellationToken);
    }
}
