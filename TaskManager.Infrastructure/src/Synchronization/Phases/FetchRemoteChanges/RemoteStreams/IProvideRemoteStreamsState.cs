/*
 * Declares an asynchronous source of remote stream status. Given the event stream mappers, the
 * current LocalStreamsState and a state change correlation token, it returns a
 * StreamsChangesStatusByStreamName. The CancellationToken lets callers abandon the call.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.RemoteStreams;

public interface IProvideRemoteStreamsState
{
    Task<StreamsChangesStatusByStreamName> Get(
        IEnumerable<IMapEventStream> eventStreamMappers,
        LocalStreamsState localStreamStates,
        IStateChangeCorrelationToken stateChangeCorrelationToken,
        CancellationToken cancellationToken);
}
