using TaskManager.Messaging.Abstractions.Messages;

namespace TaskManager.Messaging.Abstractions.Handlers;

/// <summary>
/// Handler of messages of type T. Covariant, so the bus can hold any handler as IMessageHandler&lt;IMessage&gt;.
/// </summary>
public interface IMessageHandler<out T> : IMessageHandler where T : IMessage
{
}
