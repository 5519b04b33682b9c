/*
 * Registers the named HttpClient used to report disabled-synchronization incidents. It sets the
 * client's base address from the registered configuration and chains two authorization-related
 * message handlers.
 */
using Microsoft.Extensions.DependencyInjection;
using TaskManager.Infrastructure.Auth;

namespace TaskManager.Infrastructure.Synchronization.DisabledNotifications
{
    public static class DisabledSynchronizationRemoteReporterHttpClient
    {
        /// <summary>
        /// RemoteDisabledSynchronizationNotificationReporter requests its client under this name.
        /// </summary>
        public const string NAME = nameof(DisabledSynchronizationRemoteReporterHttpClient);
        
        public static IHttpClientBuilder AddDisabledSynchronizationRemoteReporterHttpClient(this IServiceCollection services)
        {
            return services.AddHttpClient(NAME)
                .ConfigureHttpClient((container, client) =>
                {
                    // This is resolved each time a client is configured; the configuration must be
                    // registered in the container, or the next line dereferences null.
                    var configuration = container.GetService<IConfigureDisabledSynchronizationRemoteReporter>();
                    client.BaseAddress = configuration.BaseAddress;
                })
                .AddHttpMessageHandler<UserAuthorizationHttpMessageHandler>()
                .AddHttpMessageHandler<RevokeForbiddenAccessTokenHttpMessageHandler>();
        }
    }
}
