/*
 * Takes a CommandsBatch, such as one returned by IPeekUncommittedCommands.Peek, and dequeues it.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Commands;

public interface IDequeueUncommittedCommands
{
    void Dequeue(CommandsBatch commandsBatch);
}
