/*
 * Event data carrying a user, a Name, one issue ID and an integer Order. With only a protected
 * constructor and protected setters, ordinary code can assign these values only inside this type
 * or a derived type.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueOrderChanged;

public class IssueOrderChangedV1 : DomainEvent
{
    public Id<User> UserId { get; protected set; } = null!;

    public string Name { get; protected set; } = null!;

    public Id<Issue> IssueId { get; protected set; } = null!;

    public int Order { get; protected set; }

    protected IssueOrderChangedV1() { }

}
