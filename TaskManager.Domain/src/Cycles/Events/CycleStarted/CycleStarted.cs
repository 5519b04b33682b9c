/*
 * Two events marking the start of a cycle for an issue. Each takes the cycle's upcoming occurrence
 * and copies its date, reminders and due date into NextOccurence properties. V1 records the
 * occurrence date truncated to midnight, while V2 records a StartedAt timestamp as given. V1's
 * constructor is obsolete with no error flag, so calling it only yields a compiler warning.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles.Events.CycleStarted;

public class CycleStartedV1 : DomainEvent
{
    protected CycleStartedV1()
    {
    }
    
    [Obsolete("Use CycleStartedV2 instead")]
    public CycleStartedV1(
        Id<Cycle> cycleId, 
        Id<Issues.Issue> issueId,
        DateTime occurenceDate,
        CycleOccurence nextOccurence)
    {
        CycleId = cycleId;
        IssueId = issueId;
        // Date drops the time of day: 14:30 on a given day is stored as 00:00 of that same day.
        OccurenceDate = occurenceDate.Date;
        NextOccurenceDate = nextOccurence.Date;
        NextReminders = nextOccurence.Reminders;
        NextDueDate = nextOccurence.DueDate;
    }
    
    public Id<Cycle> CycleId { get; protected set; }
    public Id<Issues.Issue> IssueId { get; protected set; }
    public DateTime OccurenceDate { get; protected set; }
    public DateTime NextOccurenceDate { get; protected set; }
    public DateTime? NextDueDate { get; protected set; }
    public IDictionary<Id<User>, DateTime> NextReminders { get; protected set; }
}

public class CycleStartedV2 : DomainEvent
{
    protected CycleStartedV2()
    {
    }
    
    public CycleStartedV2(
        Id<Cycle> cycleId, 
        Id<Issues.Issue> issueId,
        CycleOccurence nextOccurence, 
        DateTime startedAt)
    {
        CycleId = cycleId;
        IssueId = issueId;
        // Stored untruncated, unlike OccurenceDate in V1, so the time of day is kept.
        StartedAt = startedAt;
        NextOccurenceDate = nextOccurence.Date;
        NextReminders = nextOccurence.Reminders;
        NextDueDate = nextOccurence.DueDate;
    }
    
    public Id<Cycle> CycleId { get; protected set; }
    public Id<Issues.Issue> IssueId { get; protected set; }
    public DateTime StartedAt { get; protected set; }
    public DateTime NextOccurenceDate { get; protected set; }
    public DateTime? NextDueDate { get; protected set; }
    public IDictionary<Id<User>, DateTime> NextReminders { get; protected set; }
}
