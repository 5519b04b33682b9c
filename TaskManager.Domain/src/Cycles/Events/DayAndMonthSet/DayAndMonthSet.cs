/*
 * Two events that configure a cycle to repeat on a given day and month, with an optional due-date
 * shift and a map of reminder shifts keyed by user. V1's constructor is obsolete and points to V2,
 * which adds Interval. V2's second constructor delegates every assignment to the first and then
 * calls CloneCommonProperties with the given source event.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles.Events.DayAndMonthSet;

public class DayAndMonthSetV1 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public int Day { get; protected set; }
    public int Month { get; protected set; }
    /// <summary>
    /// Nullable, so the schedule may carry no due-date shift.
    /// </summary>
    public int? DueDateShift { get; protected set; }
    public IDictionary<Id<User>, int> RemindersDatesShifts { get; protected set; }

    protected DayAndMonthSetV1()
    {
    }

    [Obsolete("Use DayAndMonthSetV2")]
    public DayAndMonthSetV1(
        Id<Cycle> cycleId,
        int day, 
        int month,
        int? dueDateShift,
        IDictionary<Id<User>, int> remindersDatesShifts)
    {
        CycleId = cycleId;
        Day = day;
        Month = month;
        DueDateShift = dueDateShift;
        RemindersDatesShifts = remindersDatesShifts;
    }
}

public class DayAndMonthSetV2 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public int Day { get; protected set; }
    public int Month { get; protected set; }
    public int? DueDateShift { get; protected set; }
    public IDictionary<Id<User>, int> RemindersDatesShifts { get; protected set; }
    public int Interval { get; set; }

    protected DayAndMonthSetV2()
    {
    }

    public DayAndMonthSetV2(
        Id<Cycle> cycleId,
        int day,
        int month,
        int? dueDateShift,
        IDictionary<Id<User>, int> remindersDatesShifts,
        int interval)
    {
        CycleId = cycleId;
        Day = day;
        Month = month;
        DueDateShift = dueDateShift;
        RemindersDatesShifts = remindersDatesShifts;
        Interval = interval;
    }

    /// <summary>
    /// Variant that also takes a source event; the chained constructor sets every field before
    /// CloneCommonProperties runs on it.
    /// </summary>
    public DayAndMonthSetV2(
        Id<Cycle> cycleId,
        int day,
        int month,
        int? dueDateShift,
        IDictionary<Id<User>, int> remindersDatesShifts,
        int interval,
        IDomainEvent sourceEvent) : this(cycleId, day, month, dueDateShift, remindersDatesShifts, interval)
    {
        CloneCommonProperties(sourceEvent);
    }
}
