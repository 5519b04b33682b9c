/*
 * Immutable value for one partition, holding the query's partition id, the stamp of its heads, and
 * those heads in StreamId order. A default instance has a zero id and a null stamp and heads.
 */
using System.Collections.Generic;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams
{
    public struct StreamHeadsPartition
    {
        public StreamHeadsPartition(int partitionId, string partitionStamp, IReadOnlyCollection<StreamHead> streamHeads)
        {
            PartitionId = partitionId;
            PartitionStamp = partitionStamp;
            StreamHeads = streamHeads;
        }

        public int PartitionId { get; private set; }

        public string PartitionStamp { get; private set; }

        public IReadOnlyCollection<StreamHead> StreamHeads { get; private set; }
    };
}
