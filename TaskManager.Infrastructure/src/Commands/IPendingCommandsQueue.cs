/*
 * Peeks at the next ICommand. That command can then be dequeued with an execution group id,
 * removed, or removed as errored.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Commands;

public interface IPendingCommandsQueue
{
    ICommand Peek();

    void Dequeue(ICommand command, CommandGroupId commandsExecutionGroupId);

    void Remove(ICommand command);

    void RemoveErrored(ICommand command);
}
