/*
 * Publish stores the message in the persistent queue first, then passes it to the in-memory bus
 * for immediate subscribers; subscriptions go to the in-memory bus only. Dispatch peeks messages
 * until the queue is empty. For each one it creates a DI scope, resolves every handler mapped to
 * the message's runtime type and runs them in order. A failing handler is logged, and the message
 * is dequeued after its handlers whether they succeeded or not.
 */
namespace TaskManager.Messaging;

using Abstractions.Bus;
using Abstractions.Handlers;
using Abstractions.Messages;
using Extensions.Diagnostics.Tracing;
using Diagnostic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

internal class PersistableMessagesBus : IMessageBus, IDispatchPendingMessages, IPublishMessage
{
    private readonly InMemoryMessageBus _inMemoryMessageBus;
    private readonly MessageHandlersMap _handlersMap;
    private readonly IServiceProvider _services;
    private readonly IMessagesQueue _messagesQueue;
    private readonly ILogger _logger;

    public PersistableMessagesBus(
        InMemoryMessageBus inMemoryMessageBus,
        MessageHandlersMap handlersMap,
        IMessagesQueue messagesQueue,
        ILoggerFactory loggerFactory,
        IServiceProvider services)
    {
        _inMemoryMessageBus = inMemoryMessageBus;
        _handlersMap = handlersMap;
        _messagesQueue = messagesQueue;
        _services = services;
        _logger = loggerFactory.CreateLogger("PersistableMessagesBus");
    }

    public void Dispatch()
    {
        _logger.LogTrace("Peeking messages");

        // The loop ends only when Peek returns null, so it relies on Dequeue removing each message
        // so the next Peek moves on.
        for (;;)
        {
            var message = _messagesQueue.Peek();

            if (message is null)
                break;

            // These using declarations last until the end of the iteration, so the timing and
            // activity cover the handlers and the final dequeue.
            using var _ = MessageQueueExecutionTimeEventsSource.Instance.MeasureExecutionTime();
            using var scopeActivity = ActivityScope.Start("dispatch-message");
            
            var messageType = message.GetType();

            _logger.LogDebug("Peeked message {id} of type {name}", message.Id, messageType.Name);

            // One scope per message; scoped handler dependencies are disposed when the iteration
            // ends.
            using var serviceScope = _services.CreateScope();
            var handlers = GetHandlers(serviceScope.ServiceProvider, messageType, _handlersMap);

            // With no handler, the message is still dequeued below and is therefore dropped.
            if (!handlers.Any())
                _logger.LogWarning("Message handler not found");

            foreach (var handler in handlers)
            {
                _logger.LogTrace("Found message handler {handlerName}", handler.GetType().Name);

                try
                {
                    _logger.LogTrace("Processing message");

                    handler.Process(message);

                    _logger.LogTrace("Deque message");
                    // Dequeue can run several times for one message: once per successful handler,
                    // then again after the loop.
                    _messagesQueue.Dequeue(message);
                    
                    _logger.LogDebug("Message {id} processed", message.Id);
                }
                catch (Exception e)
                {
                    // Failures are only logged; the message is not retried, because the dequeue
                    // after the loop removes it anyway.
                    _logger.LogError(e, e.Message);
                }
            }

            _messagesQueue.Dequeue(message);
            _logger.LogDebug("Message {id} dequeued", message.Id);
        }
    }

    /// <summary>
    /// Handlers come from the per-message scope. GetRequiredService throws if a mapped type is not
    /// registered, and because this happens outside the try, the exception leaves Dispatch.
    /// </summary>
    private static IReadOnlyCollection<IMessageHandler<IMessage>> GetHandlers(IServiceProvider services, Type messageType, MessageHandlersMap map) =>
        map
            .GetHandlersTypesByMessageType(messageType)
            .Select(handlerType => (IMessageHandler<IMessage>)services.GetRequiredService(handlerType))
            .ToList();

    #region IMessageBus

    public void Subscribe<TMessage>(Action<TMessage> handler)
        => _inMemoryMessageBus.Subscribe(handler);

    public void Unsubscribe<TMessage>(Action<TMessage> handler)
        => _inMemoryMessageBus.Unsubscribe(handler);

    public void Publish<TMessage>(TMessage message)
        where TMessage : IMessage
    {
        // Enqueue rethrows storage errors, so in-memory subscribers are notified only after the
        // message has been stored.
        _messagesQueue.Enqueue(message);
        
        _inMemoryMessageBus.Publish(message);
    }

    #endregion
}
