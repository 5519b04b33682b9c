/*
 * Registers the named HTTP client used for remote requests. Its base address is read from
 * IConfigureRemoteRequestsHttpClient when a client is configured. Two handlers are added that
 * append the application name and the instance id.
 */
using TaskManager.Infrastructure.Auth;

namespace TaskManager.Local.Api.Maintenance;

public static class RemoteRequestsHttpClient
{
    public const string NAME = "RemoteRequestsHttpClient";
    
    public static IHttpClientBuilder AddRemoteRequestsHttpClient(this IServiceCollection services)
    {
        return services
            .AddHttpClient(NAME)
            .ConfigureHttpClient((container, client) =>
            {
                var configuration = container.GetService<IConfigureRemoteRequestsHttpClient>();
                client.BaseAddress = configuration.BaseAddress;
            })
            .AddHttpMessageHandler<AppendApplicationNameHttpMessageHandler>()
            .AddHttpMessageHandler<AppendInstanceIdHttpMessageHandler>();
    }
}
