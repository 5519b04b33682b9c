/*
 * Abstract base that adds a user id to Message. Every subclass must pass that id to this
 * constructor.
 */
using TaskManager.Messaging.Abstractions.Messages;

namespace TaskManager.Common.Messaging;

public abstract class UserScopedMessage: Message, IUserScopedMessage
{
	protected UserScopedMessage(string userId)
	{
		UserId = userId;
	}

	public string UserId { get; protected set; }
}
