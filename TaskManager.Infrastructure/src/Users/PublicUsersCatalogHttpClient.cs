/*
 * Registers the named HttpClient used by PublicUsersCatalog. The base address comes from the
 * remote event streams configuration, and the timeout is 10 seconds.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using TaskManager.Infrastructure.ApiVersioning;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.Remoting;

namespace TaskManager.Infrastructure.Users {
    public static class PublicUsersCatalogHttpClient {
        public const string NAME = "PublicUsersCatalogHttpClient";

        public static IHttpClientBuilder AddPublicUsersCatalogHttpClient(this IServiceCollection services) =>
            services.AddHttpClient(NAME)
                    .ConfigureHttpClient((container, client) => {
                        var configuration = container.GetService<IConfigureRemoteEventStreams>();
                        client.BaseAddress = configuration.BaseAddress;
                        client.Timeout     = TimeSpan.FromSeconds(10);
                    })
                    .AddHttpMessageHandler<UserAuthorizationHttpMessageHandler>()
                    .AddHttpMessageHandler<RevokeForbiddenAccessTokenHttpMessageHandler>()
                    .AddHttpMessageHandler<RemoteEventStreamsSupportedApiVersionHttpMessageHandler>()
                    .AddHttpMessageHandler<UnsupportedApiVersionHttpMessageHandler>();
    }
}
