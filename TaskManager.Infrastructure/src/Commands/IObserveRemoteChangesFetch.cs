/*
 * NotifyChanged records an identifier. A WaitHandle signal and an identifier list then expose the
 * fetched remote data.
 */
namespace TaskManager.Infrastructure.Commands;

public interface IObserveRemoteChangesFetch<T>
{
    WaitHandle RemoteChangesFetchedSignal { get; }

    IEnumerable<T> IdentifiersWithFetchedData { get; }

    void NotifyChanged(T identifier);
}
