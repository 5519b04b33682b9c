/*
 * Asks the remote events server for stream changes against the local stream heads, after first
 * checking that the server is online. When offline, it logs at trace level and returns null.
 * Otherwise it awaits the fetch and wraps the per-name result in a
 * StreamsChangesStatusByStreamName. A failed fetch is logged as an error and rethrown, and the log
 * messages are defined once as static LoggerMessage delegates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.RemoteStreams
{
    public class RemoteStreamsStateProvider : IProvideRemoteStreamsState
    {
        private readonly IMonitorRemoteEventsServer _remoteEventsServerObserver;
        private readonly ILogger _logger;
        private readonly IFetchRemoteEventStreamsHeads _remoteEventStreamHeads;

        public RemoteStreamsStateProvider(
            ILoggerFactory loggerFactory,
            IFetchRemoteEventStreamsHeads remoteEventStreamHeads,
            IMonitorRemoteEventsServer remoteEventsServerObserver)
        {
            _remoteEventsServerObserver = remoteEventsServerObserver;
            _logger = loggerFactory.CreateLogger(typeof(RemoteStreamsStateProvider));
            _remoteEventStreamHeads = remoteEventStreamHeads;
        }

        public async Task<StreamsChangesStatusByStreamName> Get(
            IEnumerable<IMapEventStream> eventStreamMappers,
            LocalStreamsState localStreamStates,
            IStateChangeCorrelationToken stateChangeCorrelationToken,
            CancellationToken cancellationToken)
        {
            // IsOnline gives a nullable flag; an unknown status (null) counts as offline, the same
            // as false.
            if (!(await _remoteEventsServerObserver.IsOnline().ConfigureAwait(false) ?? false))
            {
                Log.RemoteServerOffline(_logger);
                // Callers get null rather than an empty status when the server is offline.
                return null;
            }

            try
            {
                // Awaits the fetch, so a failure arrives as the original exception.
                var result = await _remoteEventStreamHeads.GetStreamsChangeStatus(
                    localStreamStates,
                    stateChangeCorrelationToken,
                    cancellationToken).ConfigureAwait(false);

                return new StreamsChangesStatusByStreamName(result);
            }
            catch (Exception exception)
            {
                Log.FetchingRemoteStreamsStateFailed(_logger, exception);
                // throw; rethrows with the original stack trace, so logging here does not hide the
                // failure from the caller. Cancellation exceptions are caught here too and logged
                // as errors.
                throw;
            }
        }

        /// <summary>
        /// Both messages use event id 0 and differ only by name and level.
        /// </summary>
        private static class Log
        {
            /// <summary>
            /// LoggerMessage.Define parses the message template once, so each log call reuses the
            /// cached delegate.
            /// </summary>
            private static readonly Action<ILogger, Exception> _remoteServerOfflineMessage =
                LoggerMessage.Define(LogLevel.Trace, new EventId(0, nameof(RemoteServerOffline)), "Remote server is offline, returning");

            public static void RemoteServerOffline(ILogger logger)
            {
                _remoteServerOfflineMessage(logger, null);
            }

            private static readonly Action<ILogger, Exception> _fetchingRemoteStreamsStateFailedMessage =
                LoggerMessage.Define(LogLevel.Error, new EventId(0, nameof(FetchingRemoteStreamsStateFailed)), "An error occurred when fetching remote stream heads");

            public static void FetchingRemoteStreamsStateFailed(ILogger logger, Exception exception)
            {
                _fetchingRemoteStreamsStateFailedMessage(logger, exception);
            }
        }
    }
}
