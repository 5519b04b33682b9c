/*
 * Event data holding the time at which a user is to be reminded about an issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueReminderSet;

public class IssueReminderSetV1 : DomainEvent
{
    public Id<User> UserId { get; protected set; } = null!;

    public Id<Issue> IssueId { get; protected set; } = null!;

    public DateTime RemindAt { get; protected set; }

    protected IssueReminderSetV1() { }

    /// <summary>
    /// The Obsolete attribute directs callers to IssueReminderSetV2, which also carries activation
    /// and deactivation times. The protected constructor above is not marked.
    /// </summary>
    [Obsolete("Use IssueReminderSetV2 instead")]
    public IssueReminderSetV1(Id<User> userId, Id<Issue> issueId, DateTime remindAt)
    {
        UserId = userId;
        IssueId = issueId;
        RemindAt = remindAt;
    }
}
