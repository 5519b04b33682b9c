/*
 * An event recording an emoji added to an issue. It stores the emoji and the resulting title as
 * two separate strings, which the constructor copies without any checks.
 */
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Common;

namespace TaskManager.Domain.Issues.Events.EmojiAdded;

public class EmojiAddedV1 : DomainEvent
{
    public Id<Issue> IssueId { get; protected set; }
    public string Emoji { get; protected set; }
    public string NewTitle { get; protected set; }

    protected EmojiAddedV1() { }

    public EmojiAddedV1(Id<Issue> issueId, string emoji, string newTitle)
    {
        IssueId = issueId;
        Emoji = emoji;
        NewTitle = newTitle;
    }
}
