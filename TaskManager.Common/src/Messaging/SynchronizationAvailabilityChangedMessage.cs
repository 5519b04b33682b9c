/*
 * User-scoped message that carries only the user id, nothing else.
 */
namespace TaskManager.Common.Messaging;

public class SynchronizationAvailabilityChangedMessage : UserScopedMessage
{
	public SynchronizationAvailabilityChangedMessage(string userId) : base(userId)
	{
	}
}
