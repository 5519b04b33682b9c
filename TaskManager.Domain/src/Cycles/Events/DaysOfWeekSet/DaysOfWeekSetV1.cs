/*
 * Configures a cycle to repeat on a set of weekdays every Interval, with an optional due-date
 * shift and reminder shifts keyed by user. The second constructor delegates all assignments to the
 * first and then applies CloneCommonProperties from a source event, so the new event takes those
 * common properties from it.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles.Events.DaysOfWeekSet;

public class DaysOfWeekSetV1 : DomainEvent
{
    public Id<Cycle> CycleId { get; protected set; }
    /// <summary>
    /// A collection rather than a single DayOfWeek, so several weekdays can be set at once.
    /// </summary>
    public IReadOnlyCollection<DayOfWeek> DaysOfWeek { get; protected set; }
    public int? DueDateShift { get; protected set; }
    public IDictionary<Id<User>, int> RemindersDatesShifts { get; protected set; }
    public int Interval { get; protected set; }

    protected DaysOfWeekSetV1()
    {
    }

    public DaysOfWeekSetV1(
        Id<Cycle> cycleId,
        IReadOnlyCollection<DayOfWeek> daysOfWeek,
        int? dueDateShift,
        IDictionary<Id<User>, int> remindersDatesShifts,
        int interval)
    {
        CycleId = cycleId;
        DaysOfWeek = daysOfWeek;
        DueDateShift = dueDateShift;
        RemindersDatesShifts = remindersDatesShifts;
        Interval = interval;
    }

    public DaysOfWeekSetV1(
        Id<Cycle> cycleId,
        IReadOnlyCollection<DayOfWeek> daysOfWeek,
        int? dueDateShift,
        IDictionary<Id<User>, int> remindersDatesShifts,
        int interval,
        IDomainEvent sourceEvent) : this(cycleId, daysOfWeek, dueDateShift, remindersDatesShifts, interval)
    {
        CloneCommonProperties(sourceEvent);
    }
}
