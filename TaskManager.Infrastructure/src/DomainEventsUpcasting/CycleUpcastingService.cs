/*
 * Rewrites older cycle scheduling events into their newest versions while keeping the due-date
 * shift and reminder data each one holds. The override matches the event's concrete type and hands
 * each of the six known old versions to an overload that returns one event; any other type gets
 * null. V1 events carry no interval, so their overloads pass 1, while V2 events pass their own
 * Interval. Both weekday versions become DaysOfWeekSetV1 with a list holding one day.
 */
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Cycles.Events.DailySet;
using TaskManager.Domain.Cycles.Events.DayAndMonthSet;
using TaskManager.Domain.Cycles.Events.DayOfMonthSet;
using TaskManager.Domain.Cycles.Events.DayOfWeekSet;
using TaskManager.Domain.Cycles.Events.DaysOfWeekSet;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting
{
    public class CycleUpcastingService : EventsUpcastingService<Cycle>
    {
        protected override IReadOnlyCollection<IEvent>? Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator) =>
           @event switch
           {
               DailySetV1 dailySet => Upcast(dailySet),
               DayOfWeekSetV1 dayOfWeekSet => Upcast(dayOfWeekSet),
               DayOfWeekSetV2 dayOfWeekSet => Upcast(dayOfWeekSet),
               DayOfMonthSetV1 dayOfMonthSet => Upcast(dayOfMonthSet),
               DayOfMonthSetV2 dayOfMonthSet => Upcast(dayOfMonthSet),
               DayAndMonthSetV1 dayAndMonthSet => Upcast(dayAndMonthSet),
               _ => null
           };

        /// <summary>
        /// DailySetV1 has no interval, so DailySetV2 is built with 1 in that position.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(DailySetV1 dailySet) =>
        [
            new DailySetV2(dailySet.CycleId, dailySet.DueDateShift,
                   dailySet.RemindersDatesShifts, 1, dailySet)
        ];

        /// <summary>
        /// The single weekday is wrapped in a one-element collection, so Monday becomes [Monday] in
        /// the multi-day event, and the interval is 1 because V1 has none.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(DayOfWeekSetV1 dayOfWeekSet) =>
        [
            new DaysOfWeekSetV1(dayOfWeekSet.CycleId, [dayOfWeekSet.DayOfWeek], dayOfWeekSet.DueDateShift,
                dayOfWeekSet.RemindersDatesShifts, 1, dayOfWeekSet)
        ];

        /// <summary>
        /// Same mapping as for V1, except that the interval stored in the V2 event is copied rather
        /// than set to 1.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(DayOfWeekSetV2 dayOfWeekSet) =>
        [
            new DaysOfWeekSetV1(dayOfWeekSet.CycleId, [dayOfWeekSet.DayOfWeek], dayOfWeekSet.DueDateShift,
                dayOfWeekSet.RemindersDatesShifts, dayOfWeekSet.Interval, dayOfWeekSet)
        ];

        /// <summary>
        /// DayOfMonthSetV3 receives null as its third argument and RedmindersDays for the
        /// reminders; the interval is 1 because V1 has none.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(DayOfMonthSetV1 dayOfMonthSet) =>
        [
            new DayOfMonthSetV3(dayOfMonthSet.CycleId, dayOfMonthSet.DayOfMonth, null,
                dayOfMonthSet.RedmindersDays, 1, dayOfMonthSet)
        ];

        /// <summary>
        /// Same as the V1 overload, with the event's own Interval in place of 1.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(DayOfMonthSetV2 dayOfMonthSet) =>
        [
            new DayOfMonthSetV3(dayOfMonthSet.CycleId, dayOfMonthSet.DayOfMonth, null,
                dayOfMonthSet.RedmindersDays, dayOfMonthSet.Interval, dayOfMonthSet)
        ];

        /// <summary>
        /// Day, month, due-date shift and reminder shifts are copied unchanged; the interval is set
        /// to 1.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(DayAndMonthSetV1 dayAndMonthSet) =>
        [
            new DayAndMonthSetV2(dayAndMonthSet.CycleId, dayAndMonthSet.Day, dayAndMonthSet.Month,
                   dayAndMonthSet.DueDateShift,
                   dayAndMonthSet.RemindersDatesShifts, 1, dayAndMonthSet)
        ];
    }
}
