/*
 * Resolves, from an Autofac lifetime scope, all registered observers of materialized-view changes
 * for a given view type. It builds the closed IEnumerable<IObserverMaterializedViewsChanges<T>>
 * service type by reflection and caches it per view type in a static dictionary shared by every
 * instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Autofac;

namespace TaskManager.Infrastructure.Synchronization.Effects.MaterializedViews;

public class AutofacMaterializedViewsChangesObserversFactory : ICreateMaterializedViewsChangesObserver
{
    private readonly ILifetimeScope _scope;
    private static readonly ConcurrentDictionary<Type, Type> ObserversTypes = new ConcurrentDictionary<Type, Type>();
    
    public AutofacMaterializedViewsChangesObserversFactory(ILifetimeScope scope)
    {
        _scope = scope;
    }

    public IEnumerable<IObserverMaterializedViewsChanges> Create(Type type)
    {
        Type observerType = null;
        // On a cache miss, two threads may both build the type. TryAdd keeps the first one, and
        // MakeGenericType returns the same Type for the same arguments, so the result does not
        // change.
        if (!ObserversTypes.TryGetValue(type, out observerType))
        {
            var innerType = typeof(IObserverMaterializedViewsChanges<>).MakeGenericType(type);
            observerType = typeof(IEnumerable<>).MakeGenericType(innerType);
            ObserversTypes.TryAdd(type, observerType);
        }

        return _scope.Resolve(observerType) as IEnumerable<IObserverMaterializedViewsChanges>;
    }        
}
