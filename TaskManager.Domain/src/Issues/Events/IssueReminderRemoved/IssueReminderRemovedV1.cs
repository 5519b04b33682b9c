/*
 * Event data naming the user and the issue whose reminder is removed. The public constructor
 * assigns both IDs exactly as passed.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueReminderRemoved;

public class IssueReminderRemovedV1 : DomainEvent
{
    public Id<User> UserId { get; protected set; } = null!;

    public Id<Issue> IssueId { get; protected set; } = null!;

    protected IssueReminderRemovedV1() { }

    public IssueReminderRemovedV1(Id<User> userId, Id<Issue> issueId)
    {
        UserId = userId;
        IssueId = issueId;
    }
}
