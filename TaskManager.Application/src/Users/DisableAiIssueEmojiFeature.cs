/*
 * Command asking to turn off AI issue emojis for one user; the public constructor requires the
 * user id, and the protected one leaves it unset.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

public class DisableAiIssueEmojiFeature : Command
{
    public Id<User> UserId { get;  protected set; }

    protected DisableAiIssueEmojiFeature() { }

    public DisableAiIssueEmojiFeature(Id<User> userId)
    {
        UserId = userId;
    }
}
