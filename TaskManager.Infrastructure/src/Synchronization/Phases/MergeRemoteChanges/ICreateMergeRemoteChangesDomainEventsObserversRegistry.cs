/*
 * Declares a parameterless factory for the IDomainEventsObserversRegistry used while merging
 * remote changes.
 */
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Synchronization.Phases.MergeRemoteChanges;

public interface ICreateMergeRemoteChangesDomainEventsObserversRegistry
{
    IDomainEventsObserversRegistry Create();
}
