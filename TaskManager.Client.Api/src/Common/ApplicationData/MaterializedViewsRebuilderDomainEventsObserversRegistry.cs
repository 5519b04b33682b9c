/*
 * Wraps a domain events observers registry for view rebuilds, and builds the chain that uses it.
 * The factory resolves the core registry, wraps it in the rebuilder registry, then wraps that in a
 * unit-of-work registry. Each layer receives the previous one as its inner
 * IDomainEventsObserversRegistry. The rebuilder passes Apply and Revert to the inner registry,
 * overriding only the origin. After accepting changes, it snapshots every view the tracker reports
 * as changed or deleted.
 */
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Synchronization.Views.Changelog;
using TaskManager.Infrastructure.Views.Snapshots;
using TaskManager.Infrastructure.DomainEventsObservers;
using Autofac;
using TaskManager.Common.ReadModel;

namespace TaskManager.Client.Api.Common.ApplicationData
{
    public class MaterializedViewsRebuilderDomainEventsObserversRegistry : IDomainEventsObserversRegistry
    {
        private readonly IDomainEventsObserversRegistry _innerRegistry;
        private readonly ITrackCommandViewsChanges _commandViewsChangesTracker;
        private readonly ITakeMaterializedViewsSnapshots _materializedViewsSnapshots;
        private bool _disposed;

        public MaterializedViewsRebuilderDomainEventsObserversRegistry(IDomainEventsObserversRegistry innerRegistry,
            ITrackCommandViewsChanges commandViewsChangesTracker,
            ITakeMaterializedViewsSnapshots materializedViewsSnapshots)
        {
            _innerRegistry = innerRegistry;
            _commandViewsChangesTracker = commandViewsChangesTracker;
            _materializedViewsSnapshots = materializedViewsSnapshots;
        }

        /// <summary>
        /// Always forwards with EventOrigin.History, whatever origin the caller passes.
        /// </summary>
        public void Apply(IEnumerable<IEvent> domainEvents, EventOrigin origin)
        {
            _innerRegistry.Apply(domainEvents, EventOrigin.History);
        }

        public void Revert(IEnumerable<IEvent> domainEvents)
        {
            _innerRegistry.Revert(domainEvents);
        }

        /// <summary>
        /// The inner registry accepts first, and only then is the tracker read. Union drops views
        /// listed as both changed and deleted (by default equality), so each such view is
        /// snapshotted once.
        /// </summary>
        public void AcceptChanges(IStateChangeDescriptor changeDescriptor)
        {
            _innerRegistry.AcceptChanges(changeDescriptor);

            var changedViews = _commandViewsChangesTracker.GetChangedViews().ToList();
            var deletedViews = _commandViewsChangesTracker.GetDeletedViews().ToList();

            _materializedViewsSnapshots.TakeMaterializedViewsSnapshots(changedViews.Union(deletedViews));
        }

        /// <summary>
        /// Disposes only the inner registry; the tracker and the snapshot service are not disposed
        /// here. The flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
                _innerRegistry.Dispose();

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    public class MaterializedViewsRebuilderDomainEventsObserversRegistryFactory :
        UnitOfWorkDomainEventsObserversRegistryFactory,
        ICreateMaterializedViewsRebuilderDomainEventsObserversRegistry
    {
        public MaterializedViewsRebuilderDomainEventsObserversRegistryFactory(ILifetimeScope rootScope) : base(rootScope)
        {

        }

        public override IDomainEventsObserversRegistry Create()
        {
            // The outermost result is the unit-of-work registry. Passing the inner registry as a
            // TypedParameter overrides what the container would otherwise inject for that
            // constructor argument.
            return Create(scope => scope.Resolve<DomainEventsObserversRegistry>()
                .Pipe(domainObserversRegistry => scope.Resolve<MaterializedViewsRebuilderDomainEventsObserversRegistry>(
                    new TypedParameter(typeof(IDomainEventsObserversRegistry), domainObserversRegistry)))
                .Pipe(domainObserversRegistry => scope.Resolve<MaterializedViewEventsObserversUnitOfWorkRegistry>(
                    new TypedParameter(typeof(IDomainEventsObserversRegistry), domainObserversRegistry))));
        }
    }
}
