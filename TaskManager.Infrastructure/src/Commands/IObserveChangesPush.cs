/*
 * NotifyChanged records an identifier. A WaitHandle signal and an identifier list then expose the
 * pushed changes.
 */
namespace TaskManager.Infrastructure.Commands;

public interface IObserveChangesPush<T>
{
    WaitHandle RemoteChangesPushedSignal { get; }

    IEnumerable<T> IdentifiersWithPushedData { get; }

    void NotifyChanged(T identifier);
}
