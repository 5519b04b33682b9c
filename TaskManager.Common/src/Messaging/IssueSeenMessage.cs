/*
 * Records an issue id, a user id and a time. It derives from Message rather than the user-scoped
 * base, so it declares UserId itself.
 */
namespace TaskManager.Common.Messaging;

public class IssueSeenMessage : Message
{
    public string IssueId { get; protected set; }
    public string UserId { get; protected set; }    
    public DateTime SeenAt { get; protected set; }

    public IssueSeenMessage(string issueId, string userId, DateTime seenAt)
    {
        IssueId = issueId;
        UserId = userId;
        SeenAt = seenAt;
    }
}
