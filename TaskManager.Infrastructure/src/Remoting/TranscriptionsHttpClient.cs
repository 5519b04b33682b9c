/*
 * Registers the named HTTP client for transcriptions. Its base address comes from
 * IConfigureRemoteEventStreams when each client is created, and the timeout is one minute. The
 * handlers are added in order, so each one wraps the handlers added after it; the authorization
 * handler sees outgoing requests first, and the unsupported-version handler is innermost.
 */
using Microsoft.Extensions.DependencyInjection;
using TaskManager.Infrastructure.ApiVersioning;
using TaskManager.Infrastructure.Auth;

namespace TaskManager.Infrastructure.Remoting;

public static class TranscriptionsHttpClient
{
    public const string NAME = "TranscriptionsHttpClient";

    public static IHttpClientBuilder AddTranscriptionsHttpClient(this IServiceCollection services) =>
        services.AddHttpClient(NAME)
            .ConfigureHttpClient((container, client) =>
            {
                var configuration = container.GetService<IConfigureRemoteEventStreams>();
                // The configuration service is resolved from the container, and the null-forgiving
                // operator assumes it is registered.
                client.BaseAddress = configuration!.BaseAddress;
                client.Timeout = TimeSpan.FromMinutes(1);
            })
            .AddHttpMessageHandler<UserAuthorizationHttpMessageHandler>()
            .AddHttpMessageHandler<RevokeForbiddenAccessTokenHttpMessageHandler>()
            .AddHttpMessageHandler<AppendApplicationNameHttpMessageHandler>()
            .AddHttpMessageHandler<RemoteEventStreamsSupportedApiVersionHttpMessageHandler>()
            .AddHttpMessageHandler<UnsupportedApiVersionHttpMessageHandler>();
}
