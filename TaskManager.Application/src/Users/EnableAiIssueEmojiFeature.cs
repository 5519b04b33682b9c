/*
 * Command asking to turn on AI issue emojis for one user, whose id the public constructor
 * requires.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

public class EnableAiIssueEmojiFeature : Command
{
    public Id<User> UserId { get; protected set; }

    protected EnableAiIssueEmojiFeature() { }

    public EnableAiIssueEmojiFeature(Id<User> userId)
    {
        UserId = userId;
    }
}
