/*
 * Event data pairing a user and a Name with a sequence of issue-ID-to-order pairs, so one event
 * can carry positions for many issues at once.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueOrderChanged;

public class IssueOrderChangedV2 : DomainEvent
{
    public Id<User> UserId { get; protected set; } = null!;

    public string Name { get; protected set; } = null!;

    public IEnumerable<KeyValuePair<Id<Issue>, int>> IssuesOrder { get; protected set; } = null!;

    protected IssueOrderChangedV2() { }

}
