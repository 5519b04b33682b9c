/*
 * Registers the named client that ApiKeysRemoteRepository uses, based at the address configured
 * for remote event streams rather than the auth client. It stacks the same handlers as the
 * accounts client, in the same outermost-to-innermost order, except that the forbidden-token
 * revocation handler takes the place of the problems handler.
 */
using Microsoft.Extensions.DependencyInjection;
using TaskManager.Infrastructure.ApiVersioning;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.Remoting;

namespace TaskManager.Infrastructure.ApiKeys;

public static class ApiKeysRepositoryHttpClient
{
    public const string NAME = "ApiKeysRepositoryHttpClient";

    public static IHttpClientBuilder AddApiKeysRepositoryHttpClient(this IServiceCollection services)
    {
        return services.AddHttpClient(NAME, (container, client) =>
            {
                IConfigureRemoteEventStreams repository = container.GetService<IConfigureRemoteEventStreams>();
                client.BaseAddress = repository.BaseAddress;
                // A request running longer than ten seconds is cancelled with a
                // TaskCanceledException.
                client.Timeout = TimeSpan.FromSeconds(10);
            })
            .AddHttpMessageHandler<UserAuthorizationHttpMessageHandler>()
            .AddHttpMessageHandler<RevokeForbiddenAccessTokenHttpMessageHandler>()
            .AddHttpMessageHandler<AuthApiSupportedApiVersionHttpMessageHandler>()
            .AddHttpMessageHandler<UnsupportedApiVersionHttpMessageHandler>();
    }
}
