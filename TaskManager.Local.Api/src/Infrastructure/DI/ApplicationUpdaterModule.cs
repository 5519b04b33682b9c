/*
 * Registers with Autofac the types used to update the local application database and migrate user
 * application data, most also exposed under their concrete type. The observers registry and its
 * factory are each kept to one instance per lifetime scope.
 */
using Autofac;
using TaskManager.Local.Api.Infrastructure.ApplicationUpdates;
using TaskManager.Client.Api.Common.ApplicationData;

namespace TaskManager.Local.Api.Infrastructure.DI
{
    public class ApplicationUpdaterModule : Module
    {
        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ApplicationDatabaseUpdater>().AsSelf();
            builder.RegisterType<UserApplicationDataMigrationService>().AsImplementedInterfaces().AsSelf();
            builder.RegisterType<PendingCommandsInstantExecutor>().AsImplementedInterfaces().AsSelf();
            builder.RegisterType<ApplicationDatabase>().AsSelf();
            // Every resolution within the same lifetime scope receives this one registry instance.
            builder.RegisterType<MaterializedViewsRebuilderDomainEventsObserversRegistry>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<MaterializedViewsRebuilderDomainEventsObserversRegistryFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
        }
    }
}
