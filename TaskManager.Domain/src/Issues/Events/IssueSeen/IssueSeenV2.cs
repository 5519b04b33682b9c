/*
 * Event data with the same shape as IssueSeenV1: a user, an issue and a SeenAt time. All three are
 * stored exactly as passed by a constructor marked obsolete for backward compatibility only.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueSeen;

public class IssueSeenV2 : DomainEvent
{
    public Id<User> UserId { get; protected set; } = null!;
    
    public Id<Issue> IssueId { get; protected set; } = null!;
    
    public DateTime SeenAt { get; protected set; }
    
    protected IssueSeenV2() { }
    
    [Obsolete("Only for backward compatibility")]
    public IssueSeenV2(Id<User> userId, Id<Issue> issueId, DateTime dateTime)
    {
        IssueId = issueId;
        UserId = userId;
        SeenAt = dateTime;
    }
}
