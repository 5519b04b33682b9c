/*
 * Fetches, for one user profile, the remote changes of every event stream type known to the
 * injected mappers and returns them as a phase result. Execute checks that the profile has
 * credentials and synchronization enabled, reads the committed local stream heads, asks the remote
 * side for its stream heads, and then requests the changed event ranges in one bulk call. It then
 * walks each mapper, matches local and remote state by stream name, attaches fetched events to
 * each head whose remote version is ahead of its local one, and builds one summary per stream
 * type. Cancellation is checked between steps and yields a Cancelled result. A failed bulk fetch
 * either returns the retry handler's result or is logged and treated as an empty result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.Extensions.Exceptions;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.RemoteStreams;
using LocalStreamsState = TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams.LocalStreamsState;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges
{
    /// <summary>
    /// One phase of state synchronization. It reads shared state only through its injected
    /// collaborators and keeps no state of its own between Execute calls apart from the readonly
    /// dependencies.
    /// </summary>
    public class DirectFetchRemoteChangesPhase : IFetchRemoteChangesPhase
    {
        /// <summary>
        /// The profile being synchronized. Execute fails when it is null, has no credentials, or
        /// has synchronization turned off.
        /// </summary>
        private readonly UserProfile _profile;
        private readonly IUserProfilesService _profilesService;
        /// <summary>
        /// Defines which stream types are processed and in what order. Each mapper's StreamType
        /// becomes a key in the result dictionary, so two mappers with the same StreamType would
        /// make Dictionary.Add throw.
        /// </summary>
        private readonly IEnumerable<IMapEventStream> _eventStreamMappers;
        /// <summary>
        /// Source of the committed local stream heads, read per user id at the start of Execute.
        /// </summary>
        private readonly ICommittedStreamsStateRepository _committedStreamsState;
        private readonly IProvideRemoteStreamsState _remoteStreamsState;
        /// <summary>
        /// Consulted when a fetch throws anything other than a JsonException. A non-null result is
        /// returned from Execute as is, and null means log the error and carry on.
        /// </summary>
        private readonly IHandleFailedRemoteEventsFetch _failedRemotesEventsFetchHandler;
        private readonly ILogger _logger;
        private readonly IBuildRemoteStreamsEventsRangesRequests _remoteStreamsEventsRangesRequestsBuilder;

        private readonly IFetchRemoteEventsList _remoteEventsList;

        public DirectFetchRemoteChangesPhase(
            UserProfile profile,
            IEnumerable<IMapEventStream> eventStreamMappers,
            ICommittedStreamsStateRepository committedStreamsState,
            IProvideRemoteStreamsState remoteStreamsState,
            IHandleFailedRemoteEventsFetch failedRemotesEventsFetchHandler,
            ICreateDirectFetchRemotePhaseLogger loggerFactory,
            IUserProfilesService profilesService,
            IBuildRemoteStreamsEventsRangesRequests remoteStreamsEventsRangesRequestsBuilder,
            IFetchRemoteEventsList remoteEventsList)
        {
            // The logger comes from a dedicated factory instead of being injected directly, so
            // every Log call in this phase writes to that logger.
            _logger = loggerFactory.Create();
            _profile = profile;
            _eventStreamMappers = eventStreamMappers;
            _committedStreamsState = committedStreamsState;
            _remoteStreamsState = remoteStreamsState;
            _failedRemotesEventsFetchHandler = failedRemotesEventsFetchHandler;
            _profilesService = profilesService;
            _remoteStreamsEventsRangesRequestsBuilder = remoteStreamsEventsRangesRequestsBuilder;
            _remoteEventsList = remoteEventsList;
        }

        /// <summary>
        /// Returns Failed for a missing login, disabled sync or missing remote heads, and Cancelled
        /// as soon as the context reports cancellation. Otherwise it returns Success with one
        /// summary per stream type that has both local and remote state. Stream types lacking
        /// either are left out of the summary dictionary entirely.
        /// </summary>
        public PhaseResult<StreamTypesRemoteChanges> Execute(StateSynchronizationContext context)
        {
            // A null profile also fails here, because null != true.
            if (_profile?.HasCredentials != true)
            {
                Log.UserLoggedOut(_logger);
                return Failed();
            }

            if (_profile?.HasSynchronizationEnabled != true)
            {
                Log.SynchronizationDisabled(_logger, _profile?.UserId);
                return Failed();
            }

            // The observation tagged with the user id is disposed when this block exits, so it
            // covers every return path below, including the early Cancelled ones.
            using (DirectFetchRemoteChangesEventsSource.Instance.Observe("userId", _profile.UserId))
            {
                Log.FetchingLocalStreamHeads(_logger);
                var allLocalStreamHeads = _committedStreamsState.Get(_profile.UserId);
                Log.LocalStreamHeadsFetched(_logger);

                // The remote heads request is cancelled by either the termination token or the
                // cancellation token, whichever fires first. The linked source is disposed at the
                // end of the block.
                using (var linked = CancellationTokenSource.CreateLinkedTokenSource(context.TerminationToken, context.CancellationToken))
                {
                    // Blocks synchronously on the remote heads task. Cancellation is then judged
                    // from the context, not from the linked token, before the result is used.
                    var allRemoteHeadsResult = _remoteStreamsState.Get(_eventStreamMappers, allLocalStreamHeads, context.CorrelationToken, linked.Token).Result;
                    if (context.IsCancellationRequested)
                    {
                        return Cancelled();
                    }

                    // A null result from the remote heads provider is a phase failure, unlike a
                    // missing entry for a single stream, which only skips that stream later.
                    if (allRemoteHeadsResult == null)
                    {
                        Log.NoRemoteStreamsHeadsFetched(_logger);
                        return Failed();
                    }

                    Log.RemoteStreamsFetched(_logger);

                    // Collects one summary per processed stream type. The accumulated event total
                    // is only used in the final log message.
                    var sync = new Dictionary<Type, ISummaryStreamChanges>();
                    var fetchedEventsCount = 0;

                    // Range requests are built only when at least one local stream collection has
                    // an entry. If no local collection has any entry, requestRemoteEvents stays
                    // null, and the null condition below still sends a fetch with it.
                    var requestRemoteEvents = allLocalStreamHeads.Any(x => x.Value.GetAll().Any()) ? _remoteStreamsEventsRangesRequestsBuilder.Build(allRemoteHeadsResult)?.ToList() : null;
                    IDictionary<IIdentityEntity, IEnumerable<IEvent>> fetchedRemoteEvents = new Dictionary<IIdentityEntity, IEnumerable<IEvent>>();
                    // Null requests still trigger a fetch. An empty built list skips the network
                    // call and leaves fetchedRemoteEvents empty.
                    if (requestRemoteEvents == null || requestRemoteEvents.Any())
                    {
                        try
                        {
                            // The bulk fetch uses only the termination token, so a plain
                            // cancellation request does not abort it. It is checked again before
                            // each stream type.
                            fetchedRemoteEvents = _remoteEventsList.GetEventsRanges(requestRemoteEvents, context.CorrelationToken, context.TerminationToken).Result;
                        }
                        catch (Exception exc)
                        {
                            // A JsonException found after UnpackAggregateException disables
                            // synchronization on the profile. Execution still continues with the
                            // empty dictionary, so every changed head below ends up NotFetched.
                            if (exc.UnpackAggregateException() is JsonException)
                            {
                                // deserializing did not go well, turn off synchronisation until a client update is provided
                                _profilesService.DisableSynchronization(_profile);
                                Log.UnknownEvent(_logger, _profile, exc);
                            }
                            else
                            {
                                // For other failures the handler decides first. For example, a
                                // handler returning a result ends the phase with that result,
                                // while null falls through to logging and an empty event map.
                                var retryResult = _failedRemotesEventsFetchHandler.Handle();
                                if (retryResult != null)
                                {
                                    return retryResult;
                                }

                                Log.FetchingRemoteEventsFailed(_logger, exc);
                            }
                        }
                    }
                    else
                    {
                        fetchedRemoteEvents = new Dictionary<IIdentityEntity, IEnumerable<IEvent>>();
                    }


                    // Mappers are processed in their enumeration order, and each one adds at most
                    // one entry to sync.
                    foreach (var mapper in _eventStreamMappers)
                    {
                        if (context.IsCancellationRequested)
                        {
                            return Cancelled();
                        }

                        Log.FetchChangesForStream(_logger, mapper);
                        // Every log entry written inside this block carries the stream name as a
                        // scope property, for providers that record scopes.
                        using (_logger.BeginScope(new Dictionary<string, object> { ["streamName"] = mapper.StreamName }))
                        {
                            // Keyed by stream head, so a head listed twice in ChangedStreamsHeads
                            // would make Add throw. Its Values become the summary data for this
                            // stream type.
                            var streamHeads = new Dictionary<StreamHead, StreamData>();

                            // check local stream state availability
                            if (allLocalStreamHeads.GetByStreamName(mapper.StreamName) == null)
                            {
                                Log.LocalStreamStateUnavailable(_logger, mapper);
                                // A stream type without local state gets no summary entry at all,
                                // not even an up-to-date one.
                                continue;
                            }

                            if (context.IsCancellationRequested)
                            {
                                return Cancelled();
                            }

                            // check remote stream state availability
                            var remoteChanges = allRemoteHeadsResult.GetByStreamName(mapper.StreamName);
                            // A stream type the remote side reported nothing about is likewise
                            // skipped without a summary entry.
                            if (remoteChanges == null)
                            {
                                Log.UnknownStreamStatus(_logger, mapper.StreamName);
                                continue;
                            }

                            // check if stream changed, skip synchronization if not
                            if (remoteChanges.IsUpToDate)
                            {
                                Log.AllStreamsUpToDate(_logger, mapper);
                                // Up-to-date streams still get a summary, with an empty data list
                                // (streamHeads is still empty here) but with the remote list of
                                // removed streams, so those removals are not lost.
                                sync.Add(mapper.StreamType, new StreamChangesSummary(StreamHeadsFetchStatus.UpToDate, streamHeads.Values, remoteChanges.RemovedStreams));
                                continue;
                            }

                            Log.DetectingChangesInStreams(_logger, mapper, remoteChanges.ChangedStreamsHeads);

                            // Every changed head gets a StreamData entry, even when no events are
                            // fetched for it.
                            foreach (var remote in remoteChanges.ChangedStreamsHeads)
                            {
                                if (context.IsCancellationRequested)
                                {
                                    return Cancelled();
                                }

                                var localVersion = remote.LocalVersion;
                                var remoteVersion = remote.RemoteVersion;

                                // StreamData starts as NotFetched. Only the version check below
                                // can replace that.
                                var streamData = new StreamData(remote.StreamHead.StreamKey, remote.StreamHead.StreamType, localVersion, remoteVersion);
                                streamHeads.Add(remote.StreamHead, streamData);

                                // Only heads where the remote is ahead get events. For example,
                                // local 3 and remote 5 triggers a lookup by stream key, while
                                // local 5 and remote 5 stays NotFetched but is still reported with
                                // both versions.
                                if (localVersion < remoteVersion)
                                {
                                    Log.VersionChangeDetected(_logger, remote);

                                    try
                                    {
                                        // The lookup depends on the equality and hash code of the
                                        // IIdentityEntity stream key used by the fetched
                                        // dictionary. A missing key and a null event list are
                                        // handled the same way.
                                        if (fetchedRemoteEvents.TryGetValue(remote.StreamHead.StreamKey, out var events) && events != null)
                                        {
                                            streamData.EventsData = StreamEvents.Success(events);
                                        }
                                        else
                                        {
                                            streamData.EventsData = StreamEvents.NotFetched();
                                            Log.FetchStreamEventsFailed(_logger, remote);
                                            // Skips the counting and the per-head cancellation
                                            // check. The head stays in streamHeads marked
                                            // NotFetched, so it still appears in the summary.
                                            continue;
                                        }

                                        // Adds this stream's event count to the total. For
                                        // example, two heads with 4 and 6 events give a logged
                                        // total of 10.
                                        fetchedEventsCount += streamData.EventsData.Count;
                                        Log.StreamRemoteEventsFetched(_logger, streamData.EventsData.Events);
                                    }
                                    catch (Exception exc)
                                    {
                                        // Same split as for the bulk fetch, except that here the
                                        // head is marked Failed instead of NotFetched before
                                        // execution moves on.
                                        if (exc.UnpackAggregateException() is JsonException)
                                        {
                                            // deserializing did not go well, turn off synchronization until a client update is provided
                                            streamData.EventsData = StreamEvents.Failed();
                                            _profilesService.DisableSynchronization(_profile);
                                            Log.UnknownEvent(_logger, _profile, exc);
                                        }
                                        else
                                        {
                                            // A non-null retry result aborts the whole phase,
                                            // dropping the summaries already collected in sync.
                                            var retryResult = _failedRemotesEventsFetchHandler.Handle();
                                            if (retryResult != null)
                                            {
                                                return retryResult;
                                            }

                                            streamData.EventsData = StreamEvents.Failed();
                                            Log.FetchingStreamRemoteEventsFailed(_logger, remote, mapper, exc);
                                        }
                                    }
                                }

                                if (context.IsCancellationRequested)
                                {
                                    return Cancelled();
                                }
                            }

                            // Reported as FetchedNewChanges even if some heads ended up NotFetched
                            // or Failed. Callers have to look at each head's EventsData.
                            sync.Add(mapper.StreamType, new StreamChangesSummary(StreamHeadsFetchStatus.FetchedNewChanges, streamHeads.Values, remoteChanges.RemovedStreams));
                        }
                    }

                    Log.RemoteEventsFetched(_logger, in fetchedEventsCount);

                    // True when no local stream collection has any entry, which includes an empty
                    // local state. It is computed from local heads only, not from what was
                    // fetched.
                    var allStreamsHeadsUpToDate = allLocalStreamHeads.All(x => !x.Value.GetAll().Any());
                    
                    return Success(new StreamTypesRemoteChanges(sync, allStreamsHeadsUpToDate));
                }
            }
        }

        /// <summary>
        /// Cancelled results carry no data, so partial summaries are discarded.
        /// </summary>
        private PhaseResult<StreamTypesRemoteChanges> Cancelled()
        {
            return new PhaseResult<StreamTypesRemoteChanges>(PhaseExecutionStatus.Cancelled);
        }

        private PhaseResult<StreamTypesRemoteChanges> Success(StreamTypesRemoteChanges result)
        {
            return new PhaseResult<StreamTypesRemoteChanges>(PhaseExecutionStatus.Success, result);
        }

        private PhaseResult<StreamTypesRemoteChanges> Failed()
        {
            // Failure is created through the shared PhaseResult helper instead of the constructor
            // used by the other two results.
            return PhaseResult.Failed<StreamTypesRemoteChanges>();
        }

        /// <summary>
        /// Immutable summary for one stream type. Data holds the dictionary's Values view, which is
        /// not modified after it is handed over.
        /// </summary>
        private class StreamChangesSummary : ISummaryStreamChanges
        {
            public StreamHeadsFetchStatus FetchStatus { get; }
            public IEnumerable<IStreamData> Data { get; }
            public IEnumerable<StreamHead> RemovedStreams { get; }

            public StreamChangesSummary(StreamHeadsFetchStatus status, IEnumerable<IStreamData> values, IEnumerable<StreamHead> removedStreams)
            {
                FetchStatus = status;
                Data = values;
                RemovedStreams = removedStreams;
            }
        }

        /// <summary>
        /// Per-head record of the versions that were compared. EventsData is the only mutable
        /// member, and Execute sets it to Success, NotFetched or Failed.
        /// </summary>
        private class StreamData : IStreamData
        {
            public StreamData(IIdentityEntity streamKey, Type streamType, int consideredLocalVersion, int remoteVersion)
            {
                StreamKey = streamKey;
                StreamType = streamType;
                ConsideredLocalVersion = consideredLocalVersion;
                RemoteVersion = remoteVersion;
                // The default until Execute finds events for this head, so heads that are not
                // behind report NotFetched.
                EventsData = StreamEvents.NotFetched();
            }

            public IIdentityEntity StreamKey { get; }
            public Type StreamType { get; }
            public int ConsideredLocalVersion { get; }
            public int RemoteVersion { get; }
            public StreamEvents EventsData { get; set; }
        }

        /// <summary>
        /// Holds LoggerMessage delegates defined once per message, which avoids parsing templates
        /// on each call. Every event uses id 0 and is told apart by the method name passed as the
        /// event name.
        /// </summary>
        private static class Log
        {
            private static readonly Action<ILogger, Exception> _userLoggedOutMessage = LoggerMessage.Define(LogLevel.Debug, new EventId(0, nameof(UserLoggedOut)), "User logged out, returning");
            public static void UserLoggedOut(ILogger logger) => _userLoggedOutMessage(logger, default);

            private static readonly Action<ILogger, Exception> _fetchingLocalStreamHeadsMessage = LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(FetchingLocalStreamHeads)), "Fetching local streams heads");
            public static void FetchingLocalStreamHeads(ILogger logger) => _fetchingLocalStreamHeadsMessage(logger, default);

            private static readonly Action<ILogger, Exception> _localStreamHeadsFetchedMessage = LoggerMessage.Define(LogLevel.Debug, new EventId(0, nameof(LocalStreamHeadsFetched)), "Fetched local streams heads");
            public static void LocalStreamHeadsFetched(ILogger logger) => _localStreamHeadsFetchedMessage(logger, default);

            private static readonly Action<ILogger, Exception> _noRemoteStreamsFetchedMessage = LoggerMessage.Define(LogLevel.Debug, new EventId(0, nameof(NoRemoteStreamsHeadsFetched)), "No remote streams heads fetched, cancelling");
            public static void NoRemoteStreamsHeadsFetched(ILogger logger) => _noRemoteStreamsFetchedMessage(logger, default);

            private static readonly Action<ILogger, Exception> _remoteStreamsFetchedMessage = LoggerMessage.Define(LogLevel.Debug, new EventId(0, nameof(RemoteStreamsFetched)), "Remote streams heads fetched");
            public static void RemoteStreamsFetched(ILogger logger) => _remoteStreamsFetchedMessage(logger, default);

            private static readonly Action<ILogger, string, Exception> _fetchChangesForStreamMessage = LoggerMessage.Define<string>(LogLevel.Trace, new EventId(0, nameof(FetchChangesForStream)), "Fetch changes for stream type: {streamType}");
            public static void FetchChangesForStream(ILogger logger, IMapEventStream mapper) => _fetchChangesForStreamMessage(logger, mapper.StreamType.Name, default);

            private static readonly Action<ILogger, string, Exception> _localStreamStateUnavailableMessage = LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, nameof(LocalStreamStateUnavailable)), "Cannot get local heads data for {streamType}, skipping");
            public static void LocalStreamStateUnavailable(ILogger logger, IMapEventStream mapper) => _localStreamStateUnavailableMessage(logger, mapper.StreamType.Name, default);

            private static readonly Action<ILogger, string, Exception> _noRemoteChangesMessage = LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, nameof(NoRemoteChanges)), "No remote changes for {streamType}");
            public static void NoRemoteChanges(ILogger logger, IMapEventStream mapper) => _noRemoteChangesMessage(logger, mapper.StreamType.Name, default);

            private static readonly Action<ILogger, string, Exception> _allStreamsUpToDateMessage = LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, nameof(AllStreamsUpToDate)), "All streams of type {streamType} are up to date, skipping");
            public static void AllStreamsUpToDate(ILogger logger, IMapEventStream mapper) => _allStreamsUpToDateMessage(logger, mapper.StreamType.Name, default);

            private const LogLevel _detectingChangesInStreamsLoggingLevel = LogLevel.Debug;
            private static readonly Action<ILogger, int, string, Exception> _detectingChangesInStreamsMessage = LoggerMessage.Define<int, string>(_detectingChangesInStreamsLoggingLevel, new EventId(0, nameof(DetectingChangesInStreams)), "Detecting changes in {headsCount} streams of {streamType} type");
            public static void DetectingChangesInStreams(ILogger logger, IMapEventStream mapper, IReadOnlyCollection<StreamHeadChange> streamHeadChanges)
            {
                // The IsEnabled guard skips the Count() enumeration when Debug logging is off. A
                // null collection is logged as 0 heads.
                if (logger.IsEnabled(_detectingChangesInStreamsLoggingLevel))
                {
                    _detectingChangesInStreamsMessage(logger, streamHeadChanges?.Count() ?? 0, mapper.StreamType.Name, default);
                }
            }

            private static readonly Action<ILogger, int, Exception> _localVersionFallbackMessage = LoggerMessage.Define<int>(LogLevel.Warning, new EventId(0, nameof(LocalVersionFallback)), "Local stream version not found, using old method fallback value: {failOverLocalVersion}");
            public static void LocalVersionFallback(ILogger logger, int failOverVersion) => _localVersionFallbackMessage(logger, failOverVersion, default);

            private const LogLevel _printStreamVersionsLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, string, int, int, Exception> _printStreamVersionsMessage = LoggerMessage.Define<string, int, int>(_printStreamVersionsLoggingLevel, new EventId(0, nameof(PrintStreamVersions)), "Fetched {streamHead}, versions: [local={localVersion},remote={remote}]");
            [Conditional("EXTENDED_LOGGING")]
            public static void PrintStreamVersions(ILogger logger, StreamHeadChange streamHeadChange)
            {
                if (logger.IsEnabled(_printStreamVersionsLoggingLevel))
                {
                    _printStreamVersionsMessage(logger, streamHeadChange.StreamHead.StreamKey.Value, streamHeadChange.LocalVersion, streamHeadChange.RemoteVersion, default);
                }
            }

            private const LogLevel _versionChangeDetectedLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, string, int, int, Exception> _versionChangeDetectedMessage = LoggerMessage.Define<string, int, int>(_versionChangeDetectedLoggingLevel, new EventId(0, nameof(VersionChangeDetected)), "Detected change in stream {streamHead}, versions: [local={localVersion},remote={remote}]");
            public static void VersionChangeDetected(ILogger logger, StreamHeadChange streamHeadChange)
            {
                // Guarded so that the stream key value and the versions are only read when Trace
                // is enabled.
                if (logger.IsEnabled(_versionChangeDetectedLoggingLevel))
                {
                    _versionChangeDetectedMessage(logger, streamHeadChange.StreamHead.StreamKey.Value, streamHeadChange.LocalVersion, streamHeadChange.RemoteVersion, default);
                }
            }

            private static readonly Action<ILogger, string, Exception> _fetchStreamEventsFailedMessage = LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, nameof(FetchStreamEventsFailed)), "Fetch stream events failed for stream {streamHead}");
            public static void FetchStreamEventsFailed(ILogger logger, StreamHeadChange streamHeadChange) => _fetchStreamEventsFailedMessage(logger, streamHeadChange.StreamHead.StreamKey.Value, default);

            private const LogLevel _streamRemoteEventsFetchedLoggingLevel = LogLevel.Debug;
            private static readonly Action<ILogger, int, Exception> _streamRemoteEventsFetchedMessage = LoggerMessage.Define<int>(_streamRemoteEventsFetchedLoggingLevel, new EventId(0, nameof(StreamRemoteEventsFetched)), "Got {eventsCount} remote events");
            public static void StreamRemoteEventsFetched(ILogger logger, IEnumerable<IEvent> streamDataEvents)
            {
                // Count() enumerates the events, so it runs only when Debug is enabled.
                if (logger.IsEnabled(_streamRemoteEventsFetchedLoggingLevel))
                {
                    _streamRemoteEventsFetchedMessage(logger, streamDataEvents.Count(), default);
                }
            }

            private static readonly Action<ILogger, string, Exception> _unknownEventMessage = LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, nameof(UnknownEvent)), "Error deserializing remote events. Synchronization for user {userId} turned off.");
            /// <summary>
            /// The exception is passed through so that the log entry keeps the deserialization
            /// error with its stack trace.
            /// </summary>
            public static void UnknownEvent(ILogger logger, UserProfile profile, Exception exception) => _unknownEventMessage(logger, profile.UserId.ToString(), exception);

            private static readonly Action<ILogger, int, Exception> _remoteEventsFetchedMessage = LoggerMessage.Define<int>(LogLevel.Debug, new EventId(0, nameof(RemoteEventsFetched)), "Fetch remote events finished, got {eventsCount} events");
            /// <summary>
            /// The count is passed by readonly reference, and the delegate receives its value.
            /// </summary>
            public static void RemoteEventsFetched(ILogger logger, in int fetchedEventsCount) => _remoteEventsFetchedMessage(logger, fetchedEventsCount, default);

            private static readonly Action<ILogger, string, string, Exception> _fetchingStreamRemoteEventsFailedMessage = LoggerMessage.Define<string, string>(LogLevel.Error, new EventId(0, nameof(FetchingStreamRemoteEventsFailed)), "An error occured while fetching events for stream {streamHead} of type {streamType} ");
            public static void FetchingStreamRemoteEventsFailed(ILogger logger, StreamHeadChange streamHeadChange, IMapEventStream mapper, Exception exc) => _fetchingStreamRemoteEventsFailedMessage(logger, streamHeadChange.StreamHead.StreamKey.Value, mapper.StreamType.Name, exc);

            private static readonly Action<ILogger, Exception> _fetchingRemoteEventsFailedMessage = LoggerMessage.Define(LogLevel.Error, new EventId(0, nameof(FetchingRemoteEventsFailed)), "An error occured while fetching remote events");
            public static void FetchingRemoteEventsFailed(ILogger logger, Exception exc) => _fetchingRemoteEventsFailedMessage(logger, exc);

            private static readonly Action<ILogger, Id<User>, Exception> _synchronizationDisabledMessage = LoggerMessage.Define<Id<User>>(LogLevel.Trace, new EventId(0, nameof(SynchronizationDisabled)), "User profile has synchronization turned off (old client version): {userId}");
            /// <summary>
            /// A null user id is logged as Id&lt;User&gt;.Unknown, because the delegate takes a
            /// non-nullable Id&lt;User&gt;.
            /// </summary>
            public static void SynchronizationDisabled(ILogger logger, Id<User>? userId) => _synchronizationDisabledMessage(logger, userId ?? Id<User>.Unknown, default);

            private static readonly Action<ILogger, string, Exception> _unknownStreamStatusMessage = LoggerMessage.Define<string>(LogLevel.Debug, new EventId(0, nameof(UnknownStreamStatus)), "Unknown stream status for stream {streamName}");
            /// <summary>
            /// Takes the raw stream name, unlike most of these helpers, which take the mapper and
            /// log its type name.
            /// </summary>
            public static void UnknownStreamStatus(ILogger logger, string streamName) => _unknownStreamStatusMessage(logger, streamName, default);
        }
    }
}
