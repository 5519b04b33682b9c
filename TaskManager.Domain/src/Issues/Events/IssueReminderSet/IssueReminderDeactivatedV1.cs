/*
 * Event data recording when a user's reminder on an issue was deactivated. DeactivatedAt is stored
 * as given, so its DateTimeKind and time zone are whatever the caller supplies.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueReminderSet;

public class IssueReminderDeactivatedV1 : DomainEvent
{
    public Id<User> UserId { get; protected set; } = null!;

    public Id<Issue> IssueId { get; protected set; } = null!;

    public DateTime DeactivatedAt { get; protected set; }

    protected IssueReminderDeactivatedV1() { }

    public IssueReminderDeactivatedV1(Id<User> userId, Id<Issue> issueId, DateTime deactivatedAt)
    {
        UserId = userId;
        IssueId = issueId;
        DeactivatedAt = deactivatedAt;
    }
}
