/*
 * Pushes the events produced by a batch of commands to a remote event stream. It then marks the
 * highest pushed version of each stream as committed and notifies push observers for the context's
 * user. Push runs its guards in a fixed order, each mapped to its own PushResult: cancellation,
 * server online, communication lock, then cancellation again. The lock is held for the push, the
 * version commit and the notification, and the using block releases it. A RemoteServerIsOffline
 * thrown during that work turns into Offline instead of Pushed.
 */
using TaskManager.Infrastructure.Commands;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Common;
using TaskManager.Common.Remoting;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization.SynchronizationLimits;

namespace TaskManager.Infrastructure.Synchronization
{
    public class CommandToRemoteStreamBatchPushService : IPushCommandToRemoteStream
    {
        private static class Log
        {
            /// <summary>
            /// LoggerMessage.Define prepares the debug message once, so each log call does not
            /// parse the template again.
            /// </summary>
            private static readonly Action<ILogger, Exception> _obtainingCesCommunicationLockFailedMessage = LoggerMessage.Define(LogLevel.Debug, new EventId(0, nameof(ObtainingCesCommunicationLockFailed)), "Unable acquiring ces operation lock, returning");
            public static void ObtainingCesCommunicationLockFailed(ILogger logger)
            {
                _obtainingCesCommunicationLockFailedMessage(logger, null);
            }
        }

        private readonly ILogger _logger;
        private readonly IMonitorRemoteEventsServer _remoteEventsServerObserver;
        private readonly IRemoteBatchEventStream _remoteBatchEventStream;
        private readonly IObserveChangesPush<Id<User>> _pushObserver;
        private readonly ILimitCesOperations _limitCesOperations;
        private readonly ICommitEventsStreamsVersion _commitEventsStreamsVersionCommitter;

        public CommandToRemoteStreamBatchPushService(
            ILoggerFactory loggerFactory,
            IRemoteBatchEventStream batchEventStream,
            IObserveChangesPush<Id<User>> pushObserver,
            IMonitorRemoteEventsServer remoteEventsServerObserver,
            ILimitCesOperations limitCesOperations,
            ICommitEventsStreamsVersion commitEventsStreamsVersionCommitter)
        {
            _logger = loggerFactory.CreateLogger("Synchronization.Phases.Push.RemoteStreamPushService");
            _remoteEventsServerObserver = remoteEventsServerObserver;
            _limitCesOperations = limitCesOperations;
            _commitEventsStreamsVersionCommitter = commitEventsStreamsVersionCommitter;

            _remoteBatchEventStream = batchEventStream;
            _pushObserver = pushObserver;
        }

        public async Task<PushResult> Push(CommandsBatch batch, StateSynchronizationContext context)
        {
            // Uses a zero lock timeout and CancellationToken.None, so only the context's
            // cancellation flag and termination token can stop this push.
            return await Push(batch, TimeSpan.Zero, context, CancellationToken.None);
        }

        public async Task<PushResult> Push(CommandsBatch batch, TimeSpan cesLockTimeout, StateSynchronizationContext context, CancellationToken cancellationToken)
        {
            if (context.IsCancellationRequested)
            {
                return PushResult.Cancelled;
            }

            var isOnline = await _remoteEventsServerObserver.IsOnline().ConfigureAwait(false);

            // Any result other than true returns Offline before the communication lock is
            // requested.
            if (isOnline != true)
            {
                return PushResult.Offline;
            }

            // The lock wait listens to the context's termination token, not to the
            // cancellationToken argument.
            if (!_limitCesOperations.TryAcquireCommunicationLock(cesLockTimeout, context.TerminationToken, out IDisposable threadLock))
            {
                Log.ObtainingCesCommunicationLockFailed(_logger);

                return PushResult.CesLocked;
            }

            using (threadLock)
            {
                try
                {
                    // Checked again because cancellation may have been requested while waiting for
                    // the lock.
                    if (context.IsCancellationRequested)
                    {
                        return PushResult.Cancelled;
                    }

                    // The produced events of all commands are flattened, in command order, into
                    // one remote push. The cancellationToken argument reaches only this call.
                    await _remoteBatchEventStream.Push(batch.Commands.SelectMany(x => x.ProducedEvents), context.CorrelationToken, cancellationToken).ConfigureAwait(false);

                    // Versions are committed only after the remote push has returned. If the push
                    // throws, nothing is marked committed, and exceptions other than
                    // RemoteServerIsOffline propagate after the lock is released.
                    await UpdateStreamsCommittedVersions(batch).ConfigureAwait(false);

                    _pushObserver.NotifyChanged(context.UserId);
                }
                catch (RemoteServerIsOffline)
                {
                    return PushResult.Offline;
                }
            }

            return PushResult.Pushed;
        }

        private async Task UpdateStreamsCommittedVersions(CommandsBatch commandsBatch)
        {
            // Example: stream A with events at MutatedVersion 3 and 5 and stream B with one at 2
            // yield A committed at 5 and B at 2.
            var streams = commandsBatch.Commands
                        .SelectMany(x => x.ProducedEvents.Select(pe => new { pe.StreamId, pe.StreamName, pe.MutatedVersion }))
                        .GroupBy(x => new { x.StreamName, x.StreamId })
                        .Select(x => new StreamCommittedVersion { StreamId = x.Key.StreamId, CommittedVersion = x.Max(pe => pe.MutatedVersion) });

            // ToList runs the grouping query once before handing the result to the committer.
            await _commitEventsStreamsVersionCommitter.MarkStreamsAsCommitted(streams.ToList());
        }
    }
}
