/*
 * Registers the named HTTP client used for users-removal calls, with its base address and its
 * outgoing handler chain.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using TaskManager.Infrastructure.ApiVersioning;
using TaskManager.Infrastructure.Auth;

namespace TaskManager.Infrastructure.UsersRemoval
{
    public static class UsersRemovalHttpClient
    {
        public const string NAME = "UsersRemovalHttpClient";

        public static IHttpClientBuilder AddUsersRemovalHttpClient(this IServiceCollection services)
        {
            return services
                .AddHttpClient(NAME)
                .ConfigureHttpClient((container, client) =>
                {
                    // Resolved from the container each time the client is configured, so the base
                    // address follows the current IConfigureUsersRemovalHttpClient registration.
                    var configuration = container.GetService<IConfigureUsersRemovalHttpClient>();
                    client.BaseAddress = configuration.BaseAddress;
                })
                .AddHttpMessageHandler<UserAuthorizationHttpMessageHandler>()
                .AddHttpMessageHandler<RevokeForbiddenAccessTokenHttpMessageHandler>()
                .AddHttpMessageHandler<AppendApplicationNameHttpMessageHandler>()
                .AddHttpMessageHandler<UsersRemovalApiSupportedApiVersionHttpMessageHandler>()
                .AddHttpMessageHandler<UnsupportedApiVersionHttpMessageHandler>();
        }
    }
}
