/*
 * Event data recording when a user's reminder on an issue was activated. ActivatedAt is stored as
 * given, so its DateTimeKind and time zone are whatever the caller supplies.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueReminderSet;

public class IssueReminderActivatedV1 : DomainEvent
{
    public Id<User> UserId { get; protected set; } = null!;

    public Id<Issue> IssueId { get; protected set; } = null!;

    public DateTime ActivatedAt { get; protected set; }

    protected IssueReminderActivatedV1() { }

    public IssueReminderActivatedV1(Id<User> userId, Id<Issue> issueId, DateTime activatedAt)
    {
        UserId = userId;
        IssueId = issueId;
        ActivatedAt = activatedAt;
    }
}
