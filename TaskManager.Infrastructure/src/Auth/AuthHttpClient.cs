/*
 * Registers the named HttpClient that AuthClient uses. Its base address comes from
 * IConfigureAuthClient, resolved each time a client is created. The problems handler is added
 * first, so it wraps the API-version handler.
 */
using TaskManager.Extensions.Mvc.Problems;
using Microsoft.Extensions.DependencyInjection;

namespace TaskManager.Infrastructure.Auth;

public static class AuthHttpClient
{
    public const string NAME = "AuthHttpClient";

    public static IHttpClientBuilder AddAuthHttpClient(this IServiceCollection services)
    {
        return services.AddHttpClient(NAME, (container, client) =>
            {
                var config = container.GetService<IConfigureAuthClient>();
                client.BaseAddress = config.BaseAddress;
            })
            .AddHttpMessageHandler<HttpProblemsHttpMessageHandler>()
            .AddHttpMessageHandler<AuthApiSupportedApiVersionHttpMessageHandler>();
    }
}
