/*
 * Two single-day weekly schedule events, both marked obsolete at class level in favour of
 * DaysOfWeekSetV1, which holds a collection of days. Each declares only a protected parameterless
 * constructor, so new instances cannot be built with new from outside their hierarchy.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles.Events.DayOfWeekSet;

[Obsolete("Use DaysOfWeekSetV1")]
public class DayOfWeekSetV1 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public DayOfWeek DayOfWeek { get; protected set; }
    public int? DueDateShift { get; protected set; }
    public IDictionary<Id<User>, int> RemindersDatesShifts { get; protected set; }

    protected DayOfWeekSetV1()
    {
    }
}

[Obsolete("Use DaysOfWeekSetV1")]
public class DayOfWeekSetV2 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public DayOfWeek DayOfWeek { get; protected set; }
    public int? DueDateShift { get; protected set; }
    public IDictionary<Id<User>, int> RemindersDatesShifts { get; protected set; }
    public int Interval { get; protected set; }

    protected DayOfWeekSetV2()
    {
    }
}
