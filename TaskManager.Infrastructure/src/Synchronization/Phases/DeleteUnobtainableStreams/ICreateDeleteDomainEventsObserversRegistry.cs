/*
 * Creates the domain events observers registry used by stream deletion.
 */
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Synchronization.Phases.DeleteUnobtainableStreams;

public interface ICreateDeleteDomainEventsObserversRegistry
{
    IDomainEventsObserversRegistry Create();
}
