/*
 * Registers a named HttpClient that uses the same base address as the remote event streams and a
 * one-minute request timeout. Requests go out through the authorization, forbidden-token,
 * application-name and two API-version handlers in the order they are added, and responses return
 * through them in reverse.
 */
using TaskManager.Infrastructure.ApiVersioning;
using TaskManager.Infrastructure.Auth;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace TaskManager.Infrastructure.Remoting
{
    public static class ChatGptIssueParametersRecognitionHttpClient
    {
        public const string NAME = "ChatGptIssueParametersRecognitionHttpClient";

        public static IHttpClientBuilder AddChatGptIssueParametersRecognitionHttpClient(this IServiceCollection services) => services.AddHttpClient(NAME, (container, client) =>
        {
            // Resolved on each client creation, so IConfigureRemoteEventStreams must be registered
            // or setting BaseAddress throws on null.
            var remoteEventStreamsConfigurationProvider = container.GetService<IConfigureRemoteEventStreams>();
            client.BaseAddress = remoteEventStreamsConfigurationProvider.BaseAddress;
            client.Timeout = TimeSpan.FromMinutes(1);
        }).AddHttpMessageHandler<UserAuthorizationHttpMessageHandler>()
            .AddHttpMessageHandler<RevokeForbiddenAccessTokenHttpMessageHandler>()
            .AddHttpMessageHandler<AppendApplicationNameHttpMessageHandler>()
            .AddHttpMessageHandler<RemoteEventStreamsSupportedApiVersionHttpMessageHandler>()
            .AddHttpMessageHandler<UnsupportedApiVersionHttpMessageHandler>();

    }
}
