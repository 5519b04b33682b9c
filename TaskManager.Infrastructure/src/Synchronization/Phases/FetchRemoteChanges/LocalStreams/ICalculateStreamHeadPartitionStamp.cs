/*
 * Disposable accumulator: callers append stream heads one at a time, then read the resulting Stamp
 * string.
 */
using System;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams
{
    public interface ICalculateStreamHeadPartitionStamp : IDisposable
    {
        void AppendStreamHead(StreamHead streamHead);

        string Stamp { get; }
    }
}
