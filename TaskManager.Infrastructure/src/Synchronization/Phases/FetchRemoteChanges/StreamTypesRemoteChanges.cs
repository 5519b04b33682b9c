/*
 * Remote change summaries keyed by stream type, plus a caller-supplied flag for initial changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.RemoteStreams;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges
{
    public class StreamTypesRemoteChanges
    {
        private readonly IDictionary<Type, ISummaryStreamChanges> _data;

        public StreamTypesRemoteChanges(IDictionary<Type, ISummaryStreamChanges> data, bool hasInitialChanges)
        {
            _data = data;
            HasInitialChanges = hasInitialChanges;
        }

        /// <summary>
        /// Returns null for a stream type with no entry.
        /// </summary>
        public ISummaryStreamChanges GetByStreamType(Type type)
        {
            if (!_data.TryGetValue(type, out var result))
                return null;

            return result;
        }

        /// <summary>
        /// True when at least one stream type's summary has FetchStatus FetchedNewChanges, and an
        /// empty map gives false. Virtual, so subclasses may redefine it.
        /// </summary>
        public virtual bool HasAnyChanges()
        {
            return _data.Any(kvp => kvp.Value.FetchStatus == StreamHeadsFetchStatus.FetchedNewChanges);
        }

        public bool HasInitialChanges { get; }
    }
}
