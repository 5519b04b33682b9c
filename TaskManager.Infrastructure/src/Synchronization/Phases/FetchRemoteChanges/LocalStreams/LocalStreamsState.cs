/*
 * Read-only map from stream mapper to its LocalStreamState, carrying the partition size used to
 * build it and a name index built on first lookup.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaskManager.EventSourcing.Store;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams
{
    public class LocalStreamsState : ReadOnlyDictionary<IMapEventStream, LocalStreamState>
    {
        private Dictionary<string, LocalStreamState> _statesByStreamName;
        public int PartitionSize { get; }

        public LocalStreamsState(int partitionSize, IDictionary<IMapEventStream, LocalStreamState> dictionary) : base(dictionary)
        {
            PartitionSize = partitionSize;
        }

        public LocalStreamState GetByStreamName(string streamName)
        {
            // Built without a lock on the first call; ToDictionary throws if two mappers share a
            // stream name, and an unknown name returns null.
            if (_statesByStreamName == null)
                _statesByStreamName = this.ToDictionary(x => x.Key.StreamName, x => x.Value);

            if (!_statesByStreamName.TryGetValue(streamName, out var result))
                return null;

            return result;
        }
    }
}
