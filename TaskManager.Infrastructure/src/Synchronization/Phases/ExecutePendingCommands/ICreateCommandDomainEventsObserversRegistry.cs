/*
 * Creates a domain events observers registry for one given command.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;

public interface ICreateCommandDomainEventsObserversRegistry
{
    IDomainEventsObserversRegistry Create(ICommand command);
}
