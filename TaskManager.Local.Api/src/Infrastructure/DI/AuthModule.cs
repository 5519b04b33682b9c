/*
 * Wires authentication and account services into Autofac and defines three private adapters that
 * it registers. The first is an auth-client configuration read from IConfiguration with fallback
 * values, the second an invalidator that ignores its calls, and the third a notifier that pushes
 * completed external logins to SignalR clients. Token and impersonation services and the login
 * observer are container-wide singletons, and the auth and accounts clients live per lifetime
 * scope. The configuration, profile initializer, redirect configuration and notifier are created
 * fresh for each dependency.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using TaskManager.Client.Api.Accounts;
using TaskManager.Infrastructure.Accounts;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.PushNotifications.ExternalAuthNotifications;
using TaskManager.Infrastructure.Users;
using UsersLoginObserver = TaskManager.Infrastructure.Users.UsersLoginObserver;

namespace TaskManager.Local.Api.Infrastructure.DI
{
    public class AuthModule : Module
    {
        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<AuthClient>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<AccountsClient>().AsImplementedInterfaces().InstancePerLifetimeScope();
            // Per dependency, so each resolution builds a new instance and reads configuration
            // again. AsSelf alongside the interfaces lets callers take either IConfigureAuthClient
            // or the concrete class.
            builder.RegisterType<AuthApiConfiguration>().AsSelf().AsImplementedInterfaces().InstancePerDependency();
            builder.RegisterType<SynchronizedUserAccessTokenService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserAuthDataImpersonationService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserRefreshTokenImpersonationService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UserProfileInitializer>().AsImplementedInterfaces().InstancePerDependency();
            builder.RegisterType<UsersLoginObserver>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<NoOpUserAuthenticationOnCesStateInvalidator>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<GoogleLoginRedirectsConfiguration>().AsImplementedInterfaces().InstancePerDependency();
            builder.RegisterType<SignalRCompletedExternalLoginNotifications>().AsImplementedInterfaces().InstancePerDependency();
        }

        private class AuthApiConfiguration : IConfigureAuthClient
        {
            public AuthApiConfiguration(IConfiguration configuration)
            {
                // Each key falls back to its default when absent. A base address that is present
                // but not a valid absolute URI makes the Uri constructor throw when this type is
                // resolved.
                BaseAddress = new Uri(configuration.GetValue<string>("auth_api:base_address", "http://localhost:5011"));
                ClientId = configuration.GetValue<string>("auth_api:client_id", "ping-desktop");
                ApiVersion = configuration.GetValue<string>("auth_api:api_version", "15.0");
            }
            public Uri BaseAddress { get; }
            /// <summary>
            /// Unlike the other two properties, ClientId can be overwritten after construction.
            /// </summary>
            public string ClientId { get; set; }
            public string ApiVersion { get; }
        }
        
        private class NoOpUserAuthenticationOnCesStateInvalidator : IInvalidateUserAuthenticationOnCesState
        {
            /// <summary>
            /// Accepts the user id and returns without effect, so callers of this interface trigger
            /// nothing in this host.
            /// </summary>
            public void Invalidate(Common.Id<Domain.Users.User> userId)
            {
                // Do nothing
            }
        }
        
        private class SignalRCompletedExternalLoginNotifications 
            : INotifyAboutCompletedExternalLogin
        {
            private readonly IHubContext<ExternalAuthNotificationsHub, IExternalAuthNotifications> _hub;

            public SignalRCompletedExternalLoginNotifications(IHubContext<ExternalAuthNotificationsHub, IExternalAuthNotifications> hub)
            {
                _hub = hub;
            }

            /// <summary>
            /// Sends the result to every client connected to the hub, not only the one that started
            /// the login. The returned task completes when the hub send completes.
            /// </summary>
            public async Task ExternalAuthFinished(ExternalAuthResult result)
            {
                await _hub.Clients.All.ExternalAuthFinished(result);
            }
        }
    }
}
