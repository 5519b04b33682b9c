/*
 * Records which user deleted which issue. It holds only those two ids and implements no interface
 * beyond DomainEvent.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueDeleted;

public class IssueDeletedV1 : DomainEvent
{
    public Id<Users.User> UserId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }

    protected IssueDeletedV1()
    {
    }

    public IssueDeletedV1(Id<Users.User> userId, Id<Issue> issueId)
    {
        IssueId = issueId;
        UserId = userId;
    }
}
