namespace TaskManager.Messaging.Abstractions.Bus;

/// <summary>
/// In-process subscriptions to published messages of a type.
/// </summary>
public interface IMessageBus
{
    void Subscribe<TMessage>(Action<TMessage> handler);

    void Unsubscribe<TMessage>(Action<TMessage> handler);
}
