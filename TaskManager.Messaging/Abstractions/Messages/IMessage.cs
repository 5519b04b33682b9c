namespace TaskManager.Messaging.Abstractions.Messages;

/// <summary>
/// A message carried by the bus; Id identifies it in the queue.
/// </summary>
public interface IMessage
{
    long Id { get; }
}
