/*
 * Message store: Peek reads the next message or null, Dequeue removes one, Enqueue stores one.
 */
namespace TaskManager.Messaging;

using Abstractions.Messages;

public interface IMessagesQueue
{
    IMessage? Peek();

    void Dequeue(IMessage message);

    void Enqueue(IMessage message);
}
