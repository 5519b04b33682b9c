/*
 * Wires together the observers used while merging remote changes, and a per-user timing source for
 * the merge. The factory resolves the default domain-events observers registry and wraps it in a
 * decorator. It then wraps that decorator in a materialized-view unit-of-work registry and returns
 * the outer object. The decorator forwards apply, revert, accept and dispose calls to the registry
 * it wraps. After each accepted change it asks a view-change tracker for changed and deleted views
 * and requests snapshots of them.
 */
using TaskManager.Common;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using Autofac;
using TaskManager.Common.Performance.EventCounters;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.DomainEventsObservers;
using TaskManager.Infrastructure.Synchronization.Views.Changelog;
using TaskManager.Infrastructure.Views.Snapshots;

namespace TaskManager.Infrastructure.Synchronization.Phases.MergeRemoteChanges
{
    /// <summary>
    /// Instance is the shared object through which merge timings are observed, keyed by a user id.
    /// </summary>
    [EventSource(Name = SOURCE_NAME)]
    public class MergeRemoteChangesEventsSource : ExecutionTimeObserverEventsSource<Id<User>>
    {
        public const string SOURCE_NAME = "ping-synchronization-merge";
        public static readonly MergeRemoteChangesEventsSource Instance = new MergeRemoteChangesEventsSource();
    }

    public class MergeRemoteChangedDomainEventsObserversRegistryFactory : UnitOfWorkDomainEventsObserversRegistryFactory,
                                                                          ICreateMergeRemoteChangesDomainEventsObserversRegistry
    {
        public MergeRemoteChangedDomainEventsObserversRegistryFactory(ILifetimeScope rootScope) : base(rootScope)
        {
        }

        public override IDomainEventsObserversRegistry Create()
        {
            // Each call builds a fresh three-layer chain from the scope. The outermost registry
            // returned is the unit-of-work registry; its inner registry is the merge decorator,
            // whose inner registry is the default one.
            return Create(scope =>
                          {
                              var domainEventsObservers = scope.Resolve<DomainEventsObserversRegistry>();
                              // TypedParameter.From with the interface as type argument makes
                              // Autofac pass this instance for the decorator's
                              // IDomainEventsObserversRegistry constructor argument instead of
                              // resolving one.
                              IDomainEventsObserversRegistry mergeRemoteChangesObservers = scope.Resolve<MergeRemoteChangesDomainEventsObserversRegistry>(TypedParameter.From<IDomainEventsObserversRegistry>(domainEventsObservers));

                              return scope.Resolve<MaterializedViewEventsObserversUnitOfWorkRegistry>(TypedParameter.From(mergeRemoteChangesObservers));
                          });
        }
    }

    public class MergeRemoteChangesDomainEventsObserversRegistry : IDomainEventsObserversRegistry
    {
        /// <summary>
        /// Receives every call first; this class adds behaviour only in AcceptChanges and Dispose.
        /// </summary>
        private readonly IDomainEventsObserversRegistry _innerRegistry;
        private readonly ITrackCommandViewsChanges _commandViewsChangesTracker;
        private readonly ITakeMaterializedViewsSnapshots _materializedViewsSnapshots;

        private bool _disposed;

        public MergeRemoteChangesDomainEventsObserversRegistry(IDomainEventsObserversRegistry innerRegistry,
                                                               ITrackCommandViewsChanges commandViewsChangesTracker,
                                                               ITakeMaterializedViewsSnapshots materializedViewsSnapshots)
        {
            _innerRegistry = innerRegistry;
            _commandViewsChangesTracker = commandViewsChangesTracker;
            _materializedViewsSnapshots = materializedViewsSnapshots;
        }

        public void Apply(IEnumerable<IEvent> domainEvents, EventOrigin origin)
        {
            _innerRegistry.Apply(domainEvents, origin);
        }

        public void Revert(IEnumerable<IEvent> domainEvents)
        {
            _innerRegistry.Revert(domainEvents);
        }

        /// <summary>
        /// The inner registry accepts first and the tracker is read afterwards, so the snapshot
        /// request follows the wrapped observers' processing. If the inner call throws, no snapshot
        /// is requested.
        /// </summary>
        public void AcceptChanges(IStateChangeDescriptor changeDescriptor)
        {
            _innerRegistry.AcceptChanges(changeDescriptor);

            var changedViews = _commandViewsChangesTracker.GetChangedViews();
            var deletedViews = _commandViewsChangesTracker.GetDeletedViews();

            // Union drops a view listed as both changed and deleted, so each view is passed once;
            // ToList materializes the combined list before the call.
            _materializedViewsSnapshots.TakeMaterializedViewsSnapshots(changedViews.Union(deletedViews).ToList());
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// A second call returns early. Only the inner registry is disposed here; the tracker and
        /// the snapshot service are not.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _innerRegistry.Dispose();
            }

            _disposed = true;
        }
    }
}
