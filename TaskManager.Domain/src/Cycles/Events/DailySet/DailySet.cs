/*
 * Two events that configure a cycle to repeat daily, each with an optional due-date shift and a
 * per-user map of reminder shifts. V2 adds an Interval. Its second constructor assigns all fields
 * through the first and then calls the inherited CloneCommonProperties with a source event.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles.Events.DailySet;

public class DailySetV1 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    /// <summary>
    /// Nullable, so a daily schedule may be set without any due-date shift.
    /// </summary>
    public int? DueDateShift { get; protected set; }
    public IDictionary<Id<User>, int> RemindersDatesShifts { get; protected set; }

    protected DailySetV1()
    {
    }

    [Obsolete("Use DailySetV2")]
    public DailySetV1(
        Id<Cycle> cycleId,
        int? dueDateShift,
        IDictionary<Id<User>, int> remindersDatesShifts)
    {
        CycleId = cycleId;
        DueDateShift = dueDateShift;
        RemindersDatesShifts = remindersDatesShifts;
    }
}

public class DailySetV2 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public int? DueDateShift { get; protected set; }
    public IDictionary<Id<User>, int> RemindersDatesShifts { get; protected set; }
    public int Interval { get; protected set; }

    protected DailySetV2()
    {
    }

    public DailySetV2(
        Id<Cycle> cycleId,
        int? dueDateShift,
        IDictionary<Id<User>, int> remindersDatesShifts,
        int interval)
    {
        CycleId = cycleId;
        DueDateShift = dueDateShift;
        RemindersDatesShifts = remindersDatesShifts;
        Interval = interval;
    }

    public DailySetV2(
        Id<Cycle> cycleId,
        int? dueDateShift,
        IDictionary<Id<User>, int> remindersDatesShifts,
        int interval,
        IDomainEvent sourceEvent) : this(cycleId, dueDateShift, remindersDatesShifts, interval)
    {
        // Runs after the chained constructor has finished, so the cycle fields are already
        // assigned when the source event's common properties are applied.
        CloneCommonProperties(sourceEvent);
    }
}
