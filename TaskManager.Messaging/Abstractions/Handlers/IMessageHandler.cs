namespace TaskManager.Messaging.Abstractions.Handlers;

/// <summary>
/// Processes a message given as object; the typed handler casts it to its own message type.
/// </summary>
public interface IMessageHandler
{
    void Process(object message);
}
