/*
 * Registers the archiving services and the archived-events removal queue under their interfaces,
 * each shared within a lifetime scope.
 */
using Autofac;
using TaskManager.Local.Api.DomainArchiving;

namespace TaskManager.Local.Api.Infrastructure.DI;

public class DomainArchivingModule: Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<RemoveArchivedEventsService>().AsImplementedInterfaces().InstancePerLifetimeScope();
        builder.RegisterType<UpdateStreamInitialVersionService>().AsImplementedInterfaces().InstancePerLifetimeScope();
        // Because the queue is scoped, each lifetime scope has its own queue, and components in
        // different scopes do not see each other's entries.
        builder.RegisterType<ArchivedEventsRemovalQueue>().AsImplementedInterfaces().InstancePerLifetimeScope();
    }
}
