/*
 * Event data recording when a user saw an issue. The public constructor is marked obsolete for
 * backward compatibility only. It takes the user before the issue but assigns IssueId first, which
 * does not change the result.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueSeen;

public class IssueSeenV1 : DomainEvent
{
    public Id<User> UserId { get; protected set; } = null!;
    
    public Id<Issue> IssueId { get; protected set; } = null!;
    
    public DateTime SeenAt { get; protected set; }
    
    protected IssueSeenV1() { }
    
    [Obsolete("Only for backward compatibility")]
    public IssueSeenV1(Id<User> userId, Id<Issue> issueId, DateTime dateTime)
    {
        IssueId = issueId;
        UserId = userId;
        SeenAt = dateTime;
    }
}
