/*
 * Creates the materialized-view change observers for a given Type, returned as a sequence that may
 * hold zero or more observers.
 */
using System;
using System.Collections.Generic;

namespace TaskManager.Infrastructure.Synchronization.Effects.MaterializedViews;

public interface ICreateMaterializedViewsChangesObserver
{
    IEnumerable<IObserverMaterializedViewsChanges> Create(Type type);
}
