/*
 * Two abstract bases for events that set a user's reminder on an issue in a cycle. V1 carries a
 * concrete ReminderDate; V2 carries only the cycle, issue and user ids, and its subclasses supply
 * the timing as a day shift or a DayWithMonthShift.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles.Events.CycleReminderSet;

public abstract class CycleReminderSetV1 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public Id<Issues.Issue> IssueId { get; protected set; }
    public Id<User> UserId { get; protected set; }
    public DateTime ReminderDate { get; protected set; }

    protected CycleReminderSetV1()
    {
    }

    public CycleReminderSetV1(
        Id<Cycle> cycleId,
        Id<Issues.Issue> issueId,
        Id<User> userId,
        DateTime reminderDate)
    {
        CycleId = cycleId;
        IssueId = issueId;
        UserId = userId;
        ReminderDate = reminderDate;
    }
}

/// <summary>
/// Extended by the daily reminder event and by the V2 monthly and weekly reminder events.
/// </summary>
public abstract class CycleReminderSetV2 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public Id<Issues.Issue> IssueId { get; protected set; }
    public Id<User> UserId { get; protected set; }

    protected CycleReminderSetV2()
    {
    }

    public CycleReminderSetV2(
        Id<Cycle> cycleId,
        Id<Issues.Issue> issueId,
        Id<User> userId)
    {
        CycleId = cycleId;
        IssueId = issueId;
        UserId = userId;
    }
}
