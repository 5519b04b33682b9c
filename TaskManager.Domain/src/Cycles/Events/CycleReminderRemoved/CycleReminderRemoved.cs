/*
 * Defines two versions of an event recording that a user's reminder for an issue in a cycle was
 * removed. Each version stores the cycle, issue and user ids, which are set through its
 * constructor and afterwards changeable only by subclasses through the protected setters.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles.Events.CycleReminderRemoved;

/// <summary>
/// V1 and V2 have identical shapes; only the V1 constructor is marked obsolete.
/// </summary>
public class CycleReminderRemovedV1 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public Id<Issues.Issue> IssueId { get; protected set; }
    public Id<User> UserId { get; protected set; }

    protected CycleReminderRemovedV1()
    {
    }

    /// <summary>
    /// This Obsolete attribute has no error flag, so new calls still compile with only a warning,
    /// and V2 takes the same arguments.
    /// </summary>
    [Obsolete("Use CycleReminderRemovedV2 instead")]
    public CycleReminderRemovedV1(
        Id<Cycle> cycleId,
        Id<Issues.Issue> issueId,
        Id<User> userId)
    {
        CycleId = cycleId;
        IssueId = issueId;
        UserId = userId;
    }
}

public class CycleReminderRemovedV2 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public Id<Issues.Issue> IssueId { get; protected set; }
    public Id<User> UserId { get; protected set; }

    protected CycleReminderRemovedV2()
    {
    }

    public CycleReminderRemovedV2(
        Id<Cycle> cycleId,
        Id<Issues.Issue> issueId,
        Id<User> userId)
    {
        CycleId = cycleId;
        IssueId = issueId;
        UserId = userId;
    }
}
