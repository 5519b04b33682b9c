/*
 * Read-only lookup of remote stream changes by stream name.
 */
using System.Collections.Generic;
using TaskManager.Infrastructure.Remoting;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.RemoteStreams
{
    public class StreamsChangesStatusByStreamName
    {
        private readonly IReadOnlyDictionary<string, StreamsChanges> _dictionary;

        public StreamsChangesStatusByStreamName(IReadOnlyDictionary<string, StreamsChanges> dictionary)
        {
            _dictionary = dictionary;
        }

        /// <summary>
        /// Returns null for a name the remote result does not contain, and the ranges builder
        /// treats that as nothing to fetch.
        /// </summary>
        public StreamsChanges GetByStreamName(string streamName)
        {
            return _dictionary.TryGetValue(streamName, out var streamsChanges) ? streamsChanges : null;
        }
    }
}
