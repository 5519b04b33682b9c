/*
 * Registers the collector, package and naming services with an Autofac container. Most are single
 * shared instances, while the storage client and the name generator are built anew for each
 * dependency that needs them. Types registered AsSelf can also be resolved by their concrete
 * class, not only through their interfaces.
 */
using Autofac;

namespace TaskManager.LogsCollector
{
    public class LogsCollectorAutofacModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LogsPackageBuilder>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<Transport.FilesStorageLogsPackagesClient>()
                .AsImplementedInterfaces().InstancePerDependency();
            builder.RegisterType<LogsCollector>().AsSelf().AsImplementedInterfaces()
                .SingleInstance();
            // A second LogsCollector type, from the Collectors namespace, separate from the one in
            // this namespace registered above.
            builder.RegisterType<Collectors.LogsCollector>().AsSelf().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<DatabaseCollector>().AsSelf().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<SearchIndexesCollector>().AsSelf().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<WorkspacesDiscoveryService>().AsSelf().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<ZipPackageCompressor>().AsImplementedInterfaces()
                .SingleInstance();
            builder.RegisterType<GuidLogShipmentPackageUniqueNameGenerator>()
                .AsImplementedInterfaces().InstancePerDependency();
        }
    }
}
