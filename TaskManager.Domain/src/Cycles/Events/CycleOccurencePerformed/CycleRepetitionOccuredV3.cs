/*
 * Captures one repetition of a cycle together with the occurrence that follows it, flattening two
 * CycleOccurence values into plain properties. The current-occurrence fields come from the first
 * argument and every NextOccurence field comes from the second. Unlike the V1 and V2 repetition
 * events, it holds no issue id and does not implement IIssueEvent.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles.Events.CycleOccurencePerformed;

public class CycleRepetitionOccuredV3 : DomainEvent
{
    protected CycleRepetitionOccuredV3()
    {
    }
    
    public CycleRepetitionOccuredV3(
        Id<Cycle> cycleId, 
        CycleOccurence occurence,
        CycleOccurence nextOccurence)
    {
        CycleId = cycleId;
        Reminders = occurence.Reminders;
        OccurenceNumber = occurence.Number;
        OccurenceDate = occurence.Date;
        DueDate = occurence.DueDate;
        NextOccurenceDate = nextOccurence.Date;
        // The next occurrence's own following date, so the event reaches two occurrences past the
        // current one.
        NextOccurenceNextOccurenceDate = nextOccurence.NextOccurenceDate;
        NextOccurenceNumber = nextOccurence.Number;
        NextOccurenceReminders = nextOccurence.Reminders;
        NextOccurenceDueDate = nextOccurence.DueDate;
    }
    
    public Id<Cycle> CycleId { get; protected set; }
    public int OccurenceNumber { get; protected set; }
    public DateTime OccurenceDate { get; protected set; }
    public IDictionary<Id<User>, DateTime> Reminders { get; protected set; }
    public DateTime? DueDate { get; protected set; }
    public int NextOccurenceNumber { get; protected set; }
    public DateTime NextOccurenceDate { get; protected set; }
    public DateTime NextOccurenceNextOccurenceDate { get; protected set; }
    public IDictionary<Id<User>, DateTime> NextOccurenceReminders { get; protected set; }
    public DateTime? NextOccurenceDueDate { get; protected set; }
}
