/*
 * Registers the named HttpClient that AccountsClient uses, taking its base address from
 * IConfigureAuthClient each time a client is created. Handlers run in the order added: user
 * authorization is outermost on the way out, and the unsupported-version handler sits closest to
 * the network, so it is the first to see each response.
 */
using Microsoft.Extensions.DependencyInjection;
using TaskManager.Extensions.Mvc.Problems;
using TaskManager.Infrastructure.ApiVersioning;
using TaskManager.Infrastructure.Auth;

namespace TaskManager.Infrastructure.Accounts;

public static class AccountsHttpClient
{
    public const string NAME = "AccountsHttpClient";

    public static IHttpClientBuilder AddAccountsHttpClient(this IServiceCollection services)
    {
        return services.AddHttpClient(NAME, (container, client) =>
            {
                var authClient = container.GetService<IConfigureAuthClient>();
                client.BaseAddress = authClient.BaseAddress;
            })
            .AddHttpMessageHandler<UserAuthorizationHttpMessageHandler>()
            .AddHttpMessageHandler<HttpProblemsHttpMessageHandler>()
            .AddHttpMessageHandler<AuthApiSupportedApiVersionHttpMessageHandler>()
            .AddHttpMessageHandler<UnsupportedApiVersionHttpMessageHandler>();
    }
}
