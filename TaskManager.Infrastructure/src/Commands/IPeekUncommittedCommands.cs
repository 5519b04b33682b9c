/*
 * Returns a CommandsBatch. IDequeueUncommittedCommands takes such a batch in order to dequeue it.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Commands;

public interface IPeekUncommittedCommands
{
    CommandsBatch Peek();
}
