/*
 * Mutable carrier of a partition size and, for each stream name, an array of partition stamps.
 */
using System.Collections.Generic;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.RemoteStreams
{
    public struct PartitionedStreamsHeads
    {
        public int PartitionSize { get; set; }
        public Dictionary<string, string[]> StreamsPartitionsStamps { get; set; }
    }
}
