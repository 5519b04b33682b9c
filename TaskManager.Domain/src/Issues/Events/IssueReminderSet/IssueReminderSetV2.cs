/*
 * Event data for a user's reminder on an issue, carrying the reminder time together with optional
 * activation and deactivation times.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueReminderSet;

public class IssueReminderSetV2 : DomainEvent
{
    public Id<User> UserId { get; protected set; } = null!;

    public Id<Issue> IssueId { get; protected set; } = null!;

    public DateTime RemindAt { get; protected set; }
    /// <summary>
    /// Both timestamps are nullable and stored unchecked. An event may therefore carry neither, one
    /// or both, and nothing enforces that DeactivatedAt comes after ActivatedAt or relates to
    /// RemindAt.
    /// </summary>
    public DateTime? ActivatedAt { get; protected set; }
    public DateTime? DeactivatedAt { get; protected set; }

    protected IssueReminderSetV2() { }

    public IssueReminderSetV2(Id<User> userId, Id<Issue> issueId, DateTime remindAt, DateTime? activatedAt, DateTime? deactivatedAt)
    {
        UserId = userId;
        IssueId = issueId;
        RemindAt = remindAt;
        ActivatedAt = activatedAt;
        DeactivatedAt = deactivatedAt;
    }
}
