/*
 * Base message whose constructor assigns Id from EntityIdentifiers.Generator.Next().
 */
using TaskManager.Messaging.Abstractions.Messages;

namespace TaskManager.Common.Messaging;

public class Message : IMessage
{
    protected Message()
    {
        Id = EntityIdentifiers.Generator.Next();
    }

    public long Id { get; set; }
}
