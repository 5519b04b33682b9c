/*
 * Publishes a message; only types implementing IMessage are accepted.
 */
using TaskManager.Messaging.Abstractions.Messages;

namespace TaskManager.Messaging.Abstractions.Bus;

public interface IPublishMessage
{
    void Publish<TMessage>(TMessage message) where TMessage : IMessage;
}
