/*
 * Event data recording when a user saw a list, with the list identified only by its Name string
 * rather than by an ID. The constructor is marked obsolete for backward compatibility only.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssuesListSeen;

public class IssuesListSeenV1 : DomainEvent
{
    public string Name { get; protected set; } = null!;

    public Id<User> UserId { get; protected set; } = null!;
    
    public DateTime SeenAt { get; protected set; }

    protected IssuesListSeenV1() { }
    
    [Obsolete("Only for backward compatibility")]
    public IssuesListSeenV1(string name, Id<User> userId, DateTime seenAt)
    {
        Name = name;
        UserId = userId;
        SeenAt = seenAt;
    }
}
