/*
 * Holds one stream name's partitions as read from the store, and looks up a head by stream key
 * through a dictionary built on first use.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams
{
    public class LocalStreamState
    {
        /// <summary>
        /// Built lazily under _syncRoot with a double check, and volatile so other threads see the
        /// finished dictionary; ToDictionary throws if two heads share a StreamKey.
        /// </summary>
        private volatile IReadOnlyDictionary<IIdentityEntity, StreamHead> _headsById;

        private readonly object _syncRoot = new object();

        public LocalStreamState(IReadOnlyCollection<StreamHeadsPartition> headsPartitions)
        {
            HeadsPartitions = headsPartitions;
        }

        public IReadOnlyCollection<StreamHeadsPartition> HeadsPartitions { get; }

        public StreamHead GetByStreamKey(IIdentityEntity key)
        {
            if (_headsById == null)
                lock (_syncRoot)
                    if (_headsById == null)
                        _headsById = HeadsPartitions.SelectMany(x => x.StreamHeads).ToDictionary(x => x.StreamKey, x => x);

            if (!_headsById.TryGetValue(key, out var streamHead))
                return null;

            return streamHead;
        }

        /// <summary>
        /// Flattens the partitions in their stored order on each enumeration.
        /// </summary>
        public IEnumerable<StreamHead> GetAll()
        {
            return HeadsPartitions.SelectMany(x => x.StreamHeads);
        }
    }
}
