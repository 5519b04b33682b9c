/*
 * NotifyChanged marks a queue identifier as changed. A WaitHandle signal and a list expose the
 * changed queues.
 */
namespace TaskManager.Infrastructure.Commands;

public interface IObserveCommandsQueues<T>
{
    IEnumerable<T> ChangedQueuesIdentifiers { get; }

    WaitHandle QueueChangedSignal { get; }

    void NotifyChanged(T queueIdentifier);
}
