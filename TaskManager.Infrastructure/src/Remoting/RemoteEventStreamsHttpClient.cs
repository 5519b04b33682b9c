/*
 * Registers the named HttpClient used for remote event stream requests, reading its base address
 * from IConfigureRemoteEventStreams each time a client is created and giving it a five-minute
 * timeout.
 */
using TaskManager.Infrastructure.ApiVersioning;
using TaskManager.Infrastructure.Auth;
using Microsoft.Extensions.DependencyInjection;

namespace TaskManager.Infrastructure.Remoting;

public static class RemoteEventStreamsHttpClient
{
    public const string NAME = "RemoteEventStreamsHttpClient";
    
    public static IHttpClientBuilder AddRemoteEventStreamsHttpClient(this IServiceCollection services)
    {
        // Handlers chain in the order they are added, the first being outermost, so user
        // authorization sees each request before the API-version handlers do.
        return services
            .AddHttpClient(NAME, (container, client) =>
            {
                IConfigureRemoteEventStreams remoteEventStreamsServerConfiguration = container.GetService<IConfigureRemoteEventStreams>()!;
                
                client.BaseAddress = remoteEventStreamsServerConfiguration.BaseAddress;
                client.Timeout = TimeSpan.FromMinutes(5);
            })
            .AddHttpMessageHandler<UserAuthorizationHttpMessageHandler>()
            .AddHttpMessageHandler<RevokeForbiddenAccessTokenHttpMessageHandler>()
            .AddHttpMessageHandler<AppendApplicationNameHttpMessageHandler>()
            .AddHttpMessageHandler<AppendInstanceIdHttpMessageHandler>()
            .AddHttpMessageHandler<OfflineServerHttpMessageHandler>()
            .AddHttpMessageHandler<RemoteEventStreamsSupportedApiVersionHttpMessageHandler>()
            .AddHttpMessageHandler<UnsupportedApiVersionHttpMessageHandler>();
    }
}
