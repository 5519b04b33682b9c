/*
 * Registers the log shipment components with Autofac, mostly as singletons exposed through their
 * interfaces.
 */
using Autofac;
using TaskManager.Local.Api.Logging.DataAccess;
using TaskManager.Local.Api.Logging.Services;
using TaskManager.LogsCollector.Transport;

namespace TaskManager.Local.Api.Logging;

internal class LogShipmentModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<LogsShipmentFactory>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<LogsShipmentsQueue>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<LogsPackagesSender>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<FilesStorageLogsPackagesClient>().AsImplementedInterfaces().SingleInstance();
        // Registered only as itself, with Autofac's default of a new instance per resolve. The
        // sender it depends on is a singleton.
        builder.RegisterType<LogsShipperHostedService>().AsSelf();
        // The handler gets a new instance per resolve, while the factory and queue it uses are
        // shared singletons.
        builder.RegisterType<PackageLogsCollectorHandler>().AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<LogsPackagesRequests>().AsSelf().SingleInstance();
    }
}
