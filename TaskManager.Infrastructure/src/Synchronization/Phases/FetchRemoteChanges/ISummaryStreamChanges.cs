/*
 * Summary of fetched stream changes: the heads fetch status, per-stream data and the heads of
 * removed streams.
 */
using System.Collections.Generic;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

public interface ISummaryStreamChanges
{
    RemoteStreams.StreamHeadsFetchStatus FetchStatus { get; }

    IEnumerable<IStreamData> Data { get; }

    IEnumerable<StreamHead> RemovedStreams { get; }
}
