/*
 * Hosts the fulltext indexing pipeline for issues and collaborators. Once the host calls
 * StartAsync, six message types arriving on the bus are routed to their injected handlers, and
 * StopAsync removes those same six subscriptions. Reindex and update messages go straight to their
 * handler. Rebuild messages first pass through a static one-slot semaphore for their index kind.
 * At most one rebuild of issues and one of collaborators runs at a time across every instance of
 * the service, and a rebuild that arrives while another is running is discarded rather than
 * queued.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using TaskManager.Common.Messaging;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.Messaging.Abstractions.Handlers;

namespace TaskManager.Infrastructure.Fulltext
{
    public class FulltextIndexingService : IHostedService
    {
        /// <summary>
        /// Static, so every instance of the service in this process shares it, and a count of 1
        /// with a maximum of 1 makes it a single-holder lock. Issues and collaborators have
        /// separate locks, so a rebuild of each can run at the same time.
        /// </summary>
        private static readonly SemaphoreSlim IssuesRebuildLock = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim CollaboratorsRebuildLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Source of all six message types: subscriptions are added in StartAsync and removed in
        /// StopAsync.
        /// </summary>
        private readonly IMessageBus _messageBus;
        /// <summary>
        /// Each handler below does the actual index work for one message type; this class only
        /// routes messages to them and, for rebuilds, gates them.
        /// </summary>
        private readonly IMessageHandler<ReindexIssuesMessage> _reindexIssuesMessageHandler;
        private readonly IMessageHandler<RebuildIssuesFulltextIndexMessage> _rebuildIssuesMessageHandler;
        private readonly IMessageHandler<UpdateIssuesIndexMessage> _updateIssuesIndexMessageHandler;
        private readonly IMessageHandler<ReindexCollaboratorsMessage> _reindexCollaboratorsMessageHandler;
        private readonly IMessageHandler<RebuildCollaboratorsFulltextIndexMessage> _rebuildCollaboratorsMessageHandler;
        private readonly IMessageHandler<UpdateCollaboratorsIndexMessage> _updateCollaboratorsIndexMessageHandler;

        public FulltextIndexingService(
            IMessageBus messageBus,
            IMessageHandler<ReindexIssuesMessage> reindexIssuesMessageHandler,
            IMessageHandler<UpdateIssuesIndexMessage> updateIssuesIndexMessageHandler,
            IMessageHandler<ReindexCollaboratorsMessage> reindexCollaboratorsMessageHandler,
            IMessageHandler<UpdateCollaboratorsIndexMessage> updateCollaboratorsIndexMessageHandler,
            IMessageHandler<RebuildIssuesFulltextIndexMessage> rebuildIssuesMessageHandler,
            IMessageHandler<RebuildCollaboratorsFulltextIndexMessage> rebuildCollaboratorsMessageHandler)
        {
            _messageBus = messageBus;
            _reindexIssuesMessageHandler = reindexIssuesMessageHandler;
            _updateIssuesIndexMessageHandler = updateIssuesIndexMessageHandler;
            _reindexCollaboratorsMessageHandler = reindexCollaboratorsMessageHandler;
            _updateCollaboratorsIndexMessageHandler = updateCollaboratorsIndexMessageHandler;
            _rebuildIssuesMessageHandler = rebuildIssuesMessageHandler;
            _rebuildCollaboratorsMessageHandler = rebuildCollaboratorsMessageHandler;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // StopAsync unsubscribes exactly these six methods, so the two lists must be kept in
            // step when a message type is added or removed.
            _messageBus.Subscribe<ReindexIssuesMessage>(HandleReindexIssuesMessage);
            _messageBus.Subscribe<UpdateIssuesIndexMessage>(HandleUpdateIssuesIndexMessage);
            _messageBus.Subscribe<RebuildIssuesFulltextIndexMessage>(HandleRebuildIssuesMessage);
            _messageBus.Subscribe<ReindexCollaboratorsMessage>(HandleReindexCollaboratorsMessage);
            _messageBus.Subscribe<RebuildCollaboratorsFulltextIndexMessage>(HandleRebuildCollaboratorsMessage);
            _messageBus.Subscribe<UpdateCollaboratorsIndexMessage>(HandleUpdateCollaboratorsIndexMessage);

            // Subscribing is synchronous, so a completed task is returned and the cancellation
            // token is not used.
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _messageBus.Unsubscribe<ReindexIssuesMessage>(HandleReindexIssuesMessage);
            _messageBus.Unsubscribe<UpdateIssuesIndexMessage>(HandleUpdateIssuesIndexMessage);
            _messageBus.Unsubscribe<RebuildIssuesFulltextIndexMessage>(HandleRebuildIssuesMessage);
            _messageBus.Unsubscribe<ReindexCollaboratorsMessage>(HandleReindexCollaboratorsMessage);
            _messageBus.Unsubscribe<RebuildCollaboratorsFulltextIndexMessage>(HandleRebuildCollaboratorsMessage);
            _messageBus.Unsubscribe<UpdateCollaboratorsIndexMessage>(HandleUpdateCollaboratorsIndexMessage);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Reindex, update and other non-rebuild messages take no lock, so calls run side by side
        /// if the bus delivers them concurrently.
        /// </summary>
        private void HandleReindexIssuesMessage(ReindexIssuesMessage message)
        {
            _reindexIssuesMessageHandler.Process(message);
        }

        private void HandleRebuildIssuesMessage(RebuildIssuesFulltextIndexMessage message)
        {
            // Single-flight: if a rebuild is already in progress,
            // silently drop this message.
            if (!IssuesRebuildLock.Wait(TimeSpan.Zero))
            {
                return;
            }

            // Wait(TimeSpan.Zero) tests and takes the slot without blocking, and from here on this
            // call owns it.
            try
            {
                _rebuildIssuesMessageHandler.Process(message);
            }
            finally
            {
                // Released in finally so a handler that throws does not leave the lock held;
                // otherwise every later issues rebuild would be dropped.
                IssuesRebuildLock.Release();
            }
        }

        /// <summary>
        /// Mirrors HandleRebuildIssuesMessage but takes CollaboratorsRebuildLock, so it never
        /// blocks or drops an issues rebuild.
        /// </summary>
        private void HandleRebuildCollaboratorsMessage(RebuildCollaboratorsFulltextIndexMessage message)
        {
            // Single-flight: if a rebuild is already in progress,
            // silently drop this message.
            if (!CollaboratorsRebuildLock.Wait(TimeSpan.Zero))
            {
                return;
            }

            try
            {
                _rebuildCollaboratorsMessageHandler.Process(message);
            }
            finally
            {
                CollaboratorsRebuildLock.Release();
            }
        }

        private void HandleUpdateIssuesIndexMessage(UpdateIssuesIndexMessage message)
        {
            _updateIssuesIndexMessageHandler.Process(message);
        }

        private void HandleReindexCollaboratorsMessage(ReindexCollaboratorsMessage message)
        {
            _reindexCollaboratorsMessageHandler.Process(message);
        }

        private void HandleUpdateCollaboratorsIndexMessage(UpdateCollaboratorsIndexMessage message)
        {
            _updateCollaboratorsIndexMessageHandler.Process(message);
        }
    }
}
