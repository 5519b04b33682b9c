/*
 * Adapts untyped dispatch to typed handling. Process(object) casts to T, throwing
 * InvalidCastException on any other type, then calls the abstract overload.
 */
using TaskManager.Messaging.Abstractions.Handlers;
using TaskManager.Messaging.Abstractions.Messages;

namespace TaskManager.Common.Messaging;

public abstract class MessageHandler<T>: IMessageHandler<T> where T : IMessage
{
    public void Process(object eventData)
    {
        Process((T) eventData);
    }

    protected abstract void Process(T message);

    public Type EventType => typeof(T);
}
