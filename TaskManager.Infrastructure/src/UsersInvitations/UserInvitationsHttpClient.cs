/*
 * Registers the named HttpClient for user invitations, with the same base address and handler
 * chain as the users catalog client. No timeout is set here, so the HttpClient default of 100
 * seconds applies.
 */
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using TaskManager.Infrastructure.ApiVersioning;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.Remoting;

namespace TaskManager.Infrastructure.UsersInvitations {
    public static class UserInvitationsHttpClient {
        public const string NAME = "UserInvitationsHttpClient";

        public static IHttpClientBuilder AddUserInvitationsHttpClient(this IServiceCollection services) =>
            services.AddHttpClient(NAME)
                    .ConfigureHttpClient((container, client) => {
                        var configuration = container.GetService<IConfigureRemoteEventStreams>();
                        // The base address comes from the remote event streams configuration, so
                        // invitation requests go to the same server as the users catalog.
                        client.BaseAddress = configuration.BaseAddress;
                    })
                    .AddHttpMessageHandler<UserAuthorizationHttpMessageHandler>()
                    .AddHttpMessageHandler<RevokeForbiddenAccessTokenHttpMessageHandler>()
                    .AddHttpMessageHandler<RemoteEventStreamsSupportedApiVersionHttpMessageHandler>()
                    .AddHttpMessageHandler<UnsupportedApiVersionHttpMessageHandler>();
    }
}
