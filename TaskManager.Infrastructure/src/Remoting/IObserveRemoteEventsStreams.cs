/*
 * Collects the owners of changed remote streams. NotifyChanged reports one owner,
 * StreamsChangedSignal is a WaitHandle to wait on, and the property lists the changed owners.
 */
using System.Collections.Generic;
using System.Threading;

namespace TaskManager.Infrastructure.Remoting;

public interface IObserveRemoteEventsStreams<T>
{
    IEnumerable<T> ChangedStreamsOwnersIdentifiers { get; }

    WaitHandle StreamsChangedSignal { get; }

    void NotifyChanged(T streamOwner);
}
