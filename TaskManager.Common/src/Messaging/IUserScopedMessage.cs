using TaskManager.Messaging.Abstractions.Messages;

namespace TaskManager.Common.Messaging;

/// <summary>
/// A message that belongs to one user, identified by UserId.
/// </summary>
public interface IUserScopedMessage : IMessage
{
    string UserId { get; }
}
