/*
 * Builds the domain-events observers registry used while unobtainable streams are deleted. Inside
 * a unit-of-work scope it resolves a DomainEventsObserversRegistry and wraps it in a
 * MaterializedViewEventsObserversUnitOfWorkRegistry. The scope registrations make each
 * materialized-view change source built there report the external source, because the builder they
 * register ignores appended events.
 */
using Autofac;
using TaskManager.Application;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.DomainEventsObservers;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.Synchronization.Phases.DeleteUnobtainableStreams;

public class DeleteDomainEventsObserversRegistryFactory :
    UnitOfWorkDomainEventsObserversRegistryFactory, ICreateDeleteDomainEventsObserversRegistry
{
    public DeleteDomainEventsObserversRegistryFactory(ILifetimeScope rootScope) 
        : base(rootScope)
    {
    }

    public override IDomainEventsObserversRegistry Create()
    {
        return Create(scope =>
        {
            var materializedViewObserversRegistry = scope.Resolve<DomainEventsObserversRegistry>();
            // The inner registry is passed as a typed parameter, so Autofac uses it for the
            // wrapper's IDomainEventsObserversRegistry dependency instead of resolving that
            // service from the container.
            return scope.Resolve<MaterializedViewEventsObserversUnitOfWorkRegistry>(
                TypedParameter.From<IDomainEventsObserversRegistry>(materializedViewObserversRegistry));
        });
    }

    protected override void ConfigureUnitOfWorkScope(ContainerBuilder builder)
    {
        builder.RegisterType<BuildExternalChangeSource>()
            .AsImplementedInterfaces()
            .AsSelf()
            .InstancePerLifetimeScope();
            
        builder.RegisterType<DeletedUnobtainableEventsMaterializedViewChangeSourceFactory>()
            .As<ICreateMaterializedViewChangeSource>();
    }

    private class DeletedUnobtainableEventsMaterializedViewChangeSourceFactory :
        MaterializedViewChangeSourceFactory
    {
        /// <summary>
        /// The factory delegate ignores its argument and returns a fresh BuildExternalChangeSource
        /// on each call.
        /// </summary>
        public DeletedUnobtainableEventsMaterializedViewChangeSourceFactory(
            TaskManager.Application.UserProfile profile) : base(profile, 
                _ => new BuildExternalChangeSource())
        {
        }
    }

    private class BuildExternalChangeSource : IBuildEventBasedChangeSource
    {
        public void Append(TaskManager.EventSourcing.IEvent @event)
        {
        }

        public void EnforceExternalChange()
        {
        }

        public IMaterializedViewChangeSource ChangeSource => MaterializedViewChangeSourceFactory.ExternalSource;
    }
}
