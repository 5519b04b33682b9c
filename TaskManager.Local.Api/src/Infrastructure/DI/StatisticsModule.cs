/*
 * Registers the remote statistics service and its configuration with Autofac, both as single
 * shared instances. The configuration reads the remote base address once, when it is constructed.
 */
using Autofac;
using Microsoft.Extensions.Configuration;
using TaskManager.Infrastructure.Statistics;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class StatisticsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);

        builder.RegisterType<RemoteStatisticsConfiguration>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<TaskManager.Client.Api.Infrastructure.RemoteStatisticsService>().AsImplementedInterfaces().SingleInstance();
    }


    private class RemoteStatisticsConfiguration : IConfigureRemoteStatistics
    {
        public RemoteStatisticsConfiguration(IConfiguration configuration)
        {
            // When the key is missing, the default address is used. The Uri constructor throws if
            // the configured value is not an absolute URI.
            BaseAddress = new Uri(configuration.GetValue<string>(
                    "statistics:remote:base_address",
                    "http://localhost:5001"
                )
            );
        }

        public Uri BaseAddress { get; }
    }
}
