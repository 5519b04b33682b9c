/*
 * Three events that configure a cycle to repeat on a day of the month, with an Interval from V2
 * onwards. V1 and V2 describe the due date and reminders as DayWithMonthShift values and are
 * obsolete in favour of V3. V3 keeps DayWithMonthShift for reminders but replaces the due-date day
 * with a nullable integer shift. It also adds a constructor that calls CloneCommonProperties with
 * a source event after assigning every field.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles.Events.DayOfMonthSet;

public class DayOfMonthSetV1 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public int DayOfMonth { get; protected set; }
    public DayWithMonthShift DueDateDay { get; protected set; }
    /// <summary>
    /// Reminder days per user, each a DayWithMonthShift; V3 keeps the same value type under the
    /// property RemindersDays.
    /// </summary>
    public IDictionary<Id<User>, DayWithMonthShift> RedmindersDays { get; protected set; }

    protected DayOfMonthSetV1()
    {
    }

    [Obsolete("Use DayOfMonthSetV3")]
    public DayOfMonthSetV1(
        Id<Cycle> cycleId, 
        int dayOfMonth, 
        DayWithMonthShift dueDateDay,
        IDictionary<Id<User>, DayWithMonthShift> redmindersDays)
    {
        CycleId = cycleId;
        DayOfMonth = dayOfMonth;
        DueDateDay = dueDateDay;
        RedmindersDays = redmindersDays;
    }
}

public class DayOfMonthSetV2 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public int DayOfMonth { get; protected set; }
    public DayWithMonthShift DueDateDay { get; protected set; }
    public IDictionary<Id<User>, DayWithMonthShift> RedmindersDays { get; protected set; }
    public int Interval { get; set; }

    protected DayOfMonthSetV2()
    {
    }

    /// <summary>
    /// Obsolete without the error flag, so existing callers still compile with a warning.
    /// </summary>
    [Obsolete("Use DayOfMonthSetV3")]
    public DayOfMonthSetV2(
        Id<Cycle> cycleId,
        int dayOfMonth,
        DayWithMonthShift dueDateDay,
        IDictionary<Id<User>, DayWithMonthShift> redmindersDays,
        int interval)
    {
        CycleId = cycleId;
        DayOfMonth = dayOfMonth;
        DueDateDay = dueDateDay;
        RedmindersDays = redmindersDays;
        Interval = interval;
    }
}

public class DayOfMonthSetV3 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    public int DayOfMonth { get; protected set; }
    /// <summary>
    /// Nullable integer shift replacing the DayWithMonthShift DueDateDay of V1 and V2.
    /// </summary>
    public int? DueDateShift { get; protected set; }
    public IDictionary<Id<User>, DayWithMonthShift> RemindersDays { get; protected set; }
    public int Interval { get; set; }

    protected DayOfMonthSetV3()
    {
    }

    public DayOfMonthSetV3(
        Id<Cycle> cycleId,
        int dayOfMonth,
        int? dueDateShift,
        IDictionary<Id<User>, DayWithMonthShift> remindersDays,
        int interval)
    {
        CycleId = cycleId;
        DayOfMonth = dayOfMonth;
        DueDateShift = dueDateShift;
        RemindersDays = remindersDays;
        Interval = interval;
    }

    /// <summary>
    /// The chained constructor assigns all five fields first, then CloneCommonProperties is applied
    /// with the source event.
    /// </summary>
    public DayOfMonthSetV3(
        Id<Cycle> cycleId,
        int dayOfMonth,
        int? dueDateShift,
        IDictionary<Id<User>, DayWithMonthShift> remindersDays,
        int interval,
        IDomainEvent sourceEvent) : this(cycleId, dayOfMonth, dueDateShift, remindersDays, interval)
    {
        CloneCommonProperties(sourceEvent);
    }
}
