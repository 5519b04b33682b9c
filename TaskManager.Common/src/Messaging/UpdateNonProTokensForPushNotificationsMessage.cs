/*
 * User-scoped message carrying added and removed token lists. The constructor sets both, and
 * object initializers may still replace them.
 */
namespace TaskManager.Common.Messaging;

public class UpdateNonProTokensForPushNotificationsMessage : UserScopedMessage
{
	public UpdateNonProTokensForPushNotificationsMessage(string userId, IReadOnlyList<string> addedTokens, IReadOnlyList<string> removedTokens) : base(userId)
	{
		AddedTokens = addedTokens;
		RemovedTokens = removedTokens;
	}

	public IReadOnlyList<string> AddedTokens { get; init; }
	public IReadOnlyList<string> RemovedTokens { get; init; }
}
