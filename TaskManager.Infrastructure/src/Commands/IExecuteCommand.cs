/*
 * Runs a command of a generic ICommand type, with an ITrackStoredEvents tracker passed in
 * alongside it.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Store;

namespace TaskManager.Infrastructure.Commands;

public interface IExecuteCommand
{
    void Execute<TCommand>(ITrackStoredEvents eventsTracker, TCommand command) where TCommand : ICommand;
}
