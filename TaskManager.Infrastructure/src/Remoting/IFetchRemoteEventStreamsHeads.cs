/*
 * Asynchronously requests stream change status, given the local streams state and a correlation
 * token, with cancellation. The result is a read-only map from string keys to StreamsChanges.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;

namespace TaskManager.Infrastructure.Remoting;

public interface IFetchRemoteEventStreamsHeads
{
    Task<IReadOnlyDictionary<string, StreamsChanges>> GetStreamsChangeStatus(LocalStreamsState localStreamsState, IStateChangeCorrelationToken stateChangeCorrelationToken, CancellationToken cancellationToken);
}
