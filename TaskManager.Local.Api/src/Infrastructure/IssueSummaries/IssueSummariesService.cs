/*
 * A hosted service that connects RequestIssueSummaryMessage messages on the message bus to one
 * injected handler while the host runs. Starting subscribes a private callback, and stopping
 * unsubscribes that same method. The callback passes each message unchanged to the handler's
 * Process method.
 */
using Microsoft.Extensions.Hosting;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Common.Messaging;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.Messaging.Abstractions.Handlers;

namespace TaskManager.Local.Api.Infrastructure.IssueSummaries
{
    public class IssueSummariesService : IHostedService
    {
        private readonly IMessageBus _messageBus;
        private readonly IMessageHandler<RequestIssueSummaryMessage> _requestIssueSummaryMessageHandler;

        public IssueSummariesService(
            IMessageBus messageBus, 
            IMessageHandler<RequestIssueSummaryMessage> requestIssueSummaryMessageHandler)
        {
            _messageBus = messageBus;
            _requestIssueSummaryMessageHandler = requestIssueSummaryMessageHandler;
        }
        
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Until the host starts this service, no callback is registered here for these
            // messages.
            _messageBus.Subscribe<RequestIssueSummaryMessage>(HandleRequestIssueSummaryMessage);
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _messageBus.Unsubscribe<RequestIssueSummaryMessage>(HandleRequestIssueSummaryMessage);
            return Task.CompletedTask;
        }

        private void HandleRequestIssueSummaryMessage(RequestIssueSummaryMessage message)
        {
            _requestIssueSummaryMessageHandler.Process(message);
        }
    }
}
