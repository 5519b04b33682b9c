/*
 * Registers a named HttpClient whose base address is read from the remote event streams
 * configuration and whose timeout is one minute. Five delegating handlers are chained in
 * registration order, so an outgoing request passes through the user authorization handler first
 * and the unsupported API version handler last, with the response going back through them in
 * reverse.
 */
using TaskManager.Infrastructure.ApiVersioning;
using TaskManager.Infrastructure.Auth;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace TaskManager.Infrastructure.Remoting
{
    public static class AiIssueAssistanceHttpClient
    {
        /// <summary>
        /// Key passed to AddHttpClient, so consumers must use this exact string with
        /// IHttpClientFactory.CreateClient.
        /// </summary>
        public const string NAME = "AiIssueAssistanceHttpClient";

        public static IHttpClientBuilder AddAiIssueAssistanceHttpClient(this IServiceCollection services) => services.AddHttpClient(NAME, (container, client) =>
            {
                // IConfigureRemoteEventStreams must be registered, because GetService returns null
                // otherwise and the next line would then throw when the client is created.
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
