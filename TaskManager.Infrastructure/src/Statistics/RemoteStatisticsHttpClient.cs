/*
 * Registers the named HttpClient used for remote statistics, with its base address from
 * configuration and two message handlers. NAME is the key for creating it from IHttpClientFactory.
 */
using Microsoft.Extensions.DependencyInjection;
using TaskManager.Infrastructure.Auth;

namespace TaskManager.Infrastructure.Statistics;

public static class RemoteStatisticsHttpClient
{
    public const string NAME = nameof(RemoteStatisticsHttpClient);

    public static IHttpClientBuilder AddRemoteStatisticsHttpClient(this IServiceCollection services)
    {
        return services.AddHttpClient(NAME)
            .ConfigureHttpClient((container, client) =>
            {
                // The address is read from IConfigureRemoteStatistics each time a client is
                // configured. Handlers run in the order added: the user authorization handler
                // first, then the forbidden-token handler.
                var options = container.GetService<IConfigureRemoteStatistics>();

                client.BaseAddress = options.BaseAddress;
            })
            .AddHttpMessageHandler<UserAuthorizationHttpMessageHandler>()
            .AddHttpMessageHandler<RevokeForbiddenAccessTokenHttpMessageHandler>();
    }
}
