/*
 * Two event types for a cycle repetition tied to an issue, both implementing IIssueEvent by
 * returning IssueId from GetIssueId. V1 also carries a per-user reminders map, which V2 drops.
 * Their public constructors are marked obsolete with the error flag set, so new code cannot call
 * them and must build CycleRepetitionOccuredV3 instead. The protected parameterless constructors
 * stay available.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles.Events.CycleRepetitionOccured;

public class CycleRepetitionOccuredV1 : DomainEvent, IIssueEvent
{
    protected CycleRepetitionOccuredV1()
    {
    }
    
    /// <summary>
    /// The true argument makes any call to this constructor a compile error rather than a warning.
    /// </summary>
    [Obsolete("Use CycleRepetitionOccuredV3 instead", true)]
    public CycleRepetitionOccuredV1(
        Id<Cycle> cycleId, 
        Id<Issues.Issue> issueId, 
        DateTime occurenceDate,
        DateTime nextOccurenceDate,
        DateTime? dueDate,
        IDictionary<Id<User>, DateTime> reminders)
    {
        CycleId = cycleId;
        IssueId = issueId;
        OccurenceDate = occurenceDate;
        NextOccurenceDate = nextOccurenceDate;
        DueDate = dueDate;
        Reminders = reminders;
    }

    public DateTime OccurenceDate { get; protected set; }
    public Id<Cycle> CycleId { get; protected set; }
    public Id<Issues.Issue> IssueId { get; protected set; }
    public DateTime NextOccurenceDate { get; protected set; }
    /// <summary>
    /// Nullable, so a repetition may carry no due date.
    /// </summary>
    public DateTime? DueDate { get; protected set; }
    public IDictionary<Id<User>, DateTime> Reminders { get; protected set; }
    public Id<Issues.Issue> GetIssueId() => IssueId;
}

public class CycleRepetitionOccuredV2 : DomainEvent, IIssueEvent
{
    protected CycleRepetitionOccuredV2()
    {
    }
    
    /// <summary>
    /// Same compile-error rule as the V1 constructor; the parameter list matches V1 without the
    /// reminders map.
    /// </summary>
    [Obsolete("Use CycleRepetitionOccuredV3 instead", true)]
    public CycleRepetitionOccuredV2(
        Id<Cycle> cycleId, 
        Id<Issues.Issue> issueId, 
        DateTime occurenceDate,
        DateTime nextOccurenceDate,
        DateTime? dueDate)
    {
        CycleId = cycleId;
        IssueId = issueId;
        OccurenceDate = occurenceDate;
        NextOccurenceDate = nextOccurenceDate;
        DueDate = dueDate;
    }

    public DateTime OccurenceDate { get; protected set; }
    public Id<Cycle> CycleId { get; protected set; }
    public Id<Issues.Issue> IssueId { get; protected set; }
    public DateTime NextOccurenceDate { get; protected set; }
    public DateTime? DueDate { get; protected set; }
    public Id<Issues.Issue> GetIssueId() => IssueId;
}
