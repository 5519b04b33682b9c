/*
 * Wires the user removal client: its settings read from IConfiguration with fallback values, the
 * requesting service, and an HTTP message handler created anew on each resolve.
 */
using System;
using Autofac;
using Microsoft.Extensions.Configuration;
using TaskManager.Infrastructure.UsersRemoval;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class UsersRemovalModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<UsersRemovalConfiguration>().AsSelf().AsImplementedInterfaces().InstancePerDependency();

        builder.RegisterType<UserRemovalRequestingService>().AsImplementedInterfaces();

        builder.RegisterType<UsersRemovalApiSupportedApiVersionHttpMessageHandler>().AsSelf().InstancePerDependency();
    }

    public class UsersRemovalConfiguration : IConfigureUsersRemovalHttpClient
    {
        public UsersRemovalConfiguration(IConfiguration configuration)
        {
            // Read again on every resolve, since the configuration is registered per dependency; a
            // value that is not an absolute URI makes the Uri constructor throw.
            BaseAddress = new Uri(
                configuration.GetValue("users_removal:base_address", "http://localhost:5001")
            );

            ApiVersion = configuration.GetValue("users_removal:api_version", "16.0");
        }

        public Uri BaseAddress { get; }

        public string ApiVersion { get; }
    }
}
