/*
 * Event-sourced cycle that recurs on a set day of the month every Interval months, with an
 * optional due date and per-user reminders. The constructor validates input, finds the first
 * occurrence, turns the issue's reminders into day-plus-month offsets and applies one
 * DayOfMonthSetV3 event. The When handlers rebuild Day, DueDateShift, Interval and RemindersDays
 * from events, and GetNextOccurence reads that state through the static date helpers.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Common.Types;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Cycles.Events;
using TaskManager.Domain.Cycles.Events.CycleDueDateRemoved;
using TaskManager.Domain.Cycles.Events.CycleReminderRemoved;
using TaskManager.Domain.Cycles.Events.DayOfMonthSet;
using TaskManager.Domain.Cycles.Events.MonthlyCycleDueDateSet;
using TaskManager.Domain.Cycles.Events.MonthlyCycleReminderSet;
using TaskManager.Domain.Cycles.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Cycles;

public class MonthlyCycle : Cycle
{
    /// <summary>
    /// Value stored in Day for the month's last day; the helpers resolve it per month, e.g. 29 for
    /// February 2024.
    /// </summary>
    public const int LastDayOfMonth = -1;

    /// <summary>
    /// Matches the -1 dueDateShift that becomes one month minus a day after the occurrence, e.g. 15
    /// March gives 14 April.
    /// </summary>
    public const int DueDateInAMonth = -1;

    /// <summary>
    /// Day of month from 1 to 28, or LastDayOfMonth; in this class it is set only by the
    /// DayOfMonthSetV3 handler.
    /// </summary>
    protected int Day { get; set; }

    /// <summary>
    /// Per user, the reminder's day of month and its month offset from the occurrence month; a
    /// negative offset means an earlier month.
    /// </summary>
    protected IDictionary<Id<User>, DayWithMonthShift> RemindersDays { get; set; }

    public const string Type = "MONTHLY";

    public MonthlyCycle(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    public MonthlyCycle(MonthlyCycleParameters cycle) : base(cycle.Id, cycle.Owner, cycle.Issue)
    {
        Assert.True<InvalidOperation>(cycle.Interval > 0, "Interval must be greater than 0");
        // Accepts only 1 to 28 or LastDayOfMonth, so a fixed day exists in every month; 28 is
        // passed to InvalidDay for its message.
        Assert.True<InvalidDay>(cycle.DayOfMonth == LastDayOfMonth || (cycle.DayOfMonth >= 1 && cycle.DayOfMonth <= 28), 28);
        if (cycle.DueDateShift != null)
        {
            Assert.ArgumentBetween<InvalidOperation>(cycle.DueDateShift.Value, -1, 28, "Due date shift out of range");
        }

        var day = cycle.DayOfMonth;
        // The first occurrence anchors the reminder offsets: created 20 January with day 15, it is
        // 15 February, so a reminder on 10 February becomes day 10, shift 0.
        var firstOccurrenceDate = GetFirstOccurrenceDateWithDueDate(cycle.CreationTime, day, cycle.DueDateShift).Date;
        IDictionary<Id<User>, DayWithMonthShift> reminderDict = new Dictionary<Id<User>, DayWithMonthShift>();


        foreach (var reminderKeyValue in cycle.Issue.Reminders)
        {
            var reminder = reminderKeyValue.Value;
            var reminderDateWithMonthShift = new DayWithMonthShift
            {
                Day = reminder.ReminderDate.Day,
                MonthsShift = CalculateMonthsShift(reminder.ReminderDate, firstOccurrenceDate)
            };
            reminderDict[reminderKeyValue.Key] = reminderDateWithMonthShift;
        }


        // The event is applied before Start so the fields set by When(DayOfMonthSetV3) are already
        // in place when Start runs.
        Apply(new DayOfMonthSetV3(cycle.Id, day, cycle.DueDateShift, reminderDict, cycle.Interval));
        Start(cycle.CreationTime);
    }

    private void When(MonthlyCycleDueDateSetV1 dueDateSet)
    {
    }

    private void When(CycleDueDateRemovedV1 cycleDueDateRemoved)
    {
    }

    /// <summary>
    /// Stores the reminder relative to the next occurrence after reminderSetTime: occurrence 2
    /// March and reminder 28 February give day 28, shift -1, so later occurrences place it in the
    /// previous month.
    /// </summary>
    public override void SetReminder(Collaborator user, DateTime reminder, DateTime reminderSetTime)
    {
        var occurence = GetNextOccurence(reminderSetTime);
        var reminderDay = new DayWithMonthShift
        {
            Day = reminder.Day,
            MonthsShift = CalculateMonthsShift(reminder, occurence.Date)
        };
        Apply(new MonthlyCycleReminderSetV2(Id, IssueId, user.UserId, reminderDay));
    }

    private void When(MonthlyCycleReminderSetV1 cycleReminderSet)
    {
        RemindersDays[cycleReminderSet.UserId] = cycleReminderSet.ReminderDay;
    }

    private void When(MonthlyCycleReminderSetV2 cycleReminderSet)
    {
        RemindersDays[cycleReminderSet.UserId] = cycleReminderSet.ReminderDay;
    }

    public override void RemoveReminder(Collaborator editor)
    {
        Apply(new CycleReminderRemovedV2(Id, IssueId, editor.UserId));
    }

    private void When(CycleReminderRemovedV1 cycleReminderRemoved)
    {
        if (RemindersDays.ContainsKey(cycleReminderRemoved.UserId))
        {
            RemindersDays.Remove(cycleReminderRemoved.UserId);
        }
    }

    private void When(CycleReminderRemovedV2 cycleReminderRemoved)
    {
        if (RemindersDays.ContainsKey(cycleReminderRemoved.UserId))
        {
            RemindersDays.Remove(cycleReminderRemoved.UserId);
        }
    }

    protected override CycleOccurence GetNextOccurence(DateTime lastOccurenceDate, bool isFirst = false)
    {
        // The first candidate is lastOccurenceDate's own day at midnight, never later than
        // lastOccurenceDate, so the loop runs at least once unless the first-today case applies.
        var occurrenceDateWithDueDateForFirstGoal = GetNextOccurrenceDateWithDueDate(lastOccurenceDate.Date.Day, lastOccurenceDate.Date.Month, lastOccurenceDate.Date.Year, 0, DueDateShift);
        var nextOccurenceStreakAttempt = 0;

        // On the first call, a start day matching Day makes that day itself the occurrence.
        var isFirstOccurrenceToday = isFirst && IsOccurrenceMatchingToToday(lastOccurenceDate, Day);

        // Each pass moves the candidate: a day after Day goes to next month, a day before Day
        // stays in the month, and a match advances Interval months; e.g. Day 15, last 15 March
        // 10:00, gives 15 April.
        while (!isFirstOccurrenceToday && occurrenceDateWithDueDateForFirstGoal.Date <= lastOccurenceDate)
        {
            var daysInMonth = DateTime.DaysInMonth(occurrenceDateWithDueDateForFirstGoal.Date.Year, occurrenceDateWithDueDateForFirstGoal.Date.Month);
            var monthshift = 0;

            // For LastDayOfMonth only the final day counts as a match; an earlier day stays in its
            // month and resolves to the last day, e.g. 10 February 2024 becomes 29 February.
            if (Day == LastDayOfMonth)
            {
                if (occurrenceDateWithDueDateForFirstGoal.Date.Day >= daysInMonth)
                {
                    monthshift = Interval;
                }
            }
            else
            {
                if (occurrenceDateWithDueDateForFirstGoal.Date.Day != Day)
                {
                    if (occurrenceDateWithDueDateForFirstGoal.Date.Day > Day)
                    {
                        monthshift = 1;
                    }
                }
                else
                {
                    monthshift = Interval;
                }
            }


            var newMonth = occurrenceDateWithDueDateForFirstGoal.Date.Month + monthshift;
            var newYear = occurrenceDateWithDueDateForFirstGoal.Date.Year;
            if (newMonth > 12)
            {
                newMonth -= 12;
                newYear++;
            }


            // The attempt counter is passed as the interval, so the first pass adds no extra month
            // and each later pass adds one more.
            occurrenceDateWithDueDateForFirstGoal = GetNextOccurrenceDateWithDueDate(Day, newMonth, newYear, nextOccurenceStreakAttempt++, DueDateShift);
        }


        // Each reminder lands on its stored day in the occurrence month plus its month offset,
        // clamped to that month's length.
        var occurrenceDateWithDueDateForReminderDate = new Dictionary<Id<User>, DateTime>();
        if (RemindersDays != null)
        {
            foreach (var reminder in RemindersDays)
            {
                var DayWithMonthPair = reminder.Value;
                var dateOccurrence = GetNextOccurrenceDate(
                    DayWithMonthPair.Day,
                    occurrenceDateWithDueDateForFirstGoal.Date.Month,
                    occurrenceDateWithDueDateForFirstGoal.Date.Year,
                    DayWithMonthPair.MonthsShift
                );
                occurrenceDateWithDueDateForReminderDate.Add(reminder.Key, dateOccurrence);
            }
        }

        // The following occurrence is Interval months later, on Day clamped to that month.
        var nextOccurrenceDateWithShift = GetNextOccurrenceDate(
            Day,
            occurrenceDateWithDueDateForFirstGoal.Date.Month,
            occurrenceDateWithDueDateForFirstGoal.Date.Year,
            Interval);


        return BuildOccurence(
            date: occurrenceDateWithDueDateForFirstGoal.Date,
            nextOccurrenceDate: nextOccurrenceDateWithShift,
            remindersDates: occurrenceDateWithDueDateForReminderDate,
            dueDate: occurrenceDateWithDueDateForFirstGoal.DueDate);

    }

    private void When(DayOfMonthSetV3 dayOfWeekSet)
    {
        Day = dayOfWeekSet.DayOfMonth;
        DueDateShift = dayOfWeekSet.DueDateShift;
        RemindersDays = dayOfWeekSet.RemindersDays;
        Interval = dayOfWeekSet.Interval;
    }

    public override string CycleType
    {
        get { return Type; }
    }

    /// <summary>
    /// Adds interval to month, brings the month into 1 to 12 one year per pass in either direction,
    /// then clamps the day: LastDayOfMonth or a day past month end becomes the last day, e.g. day
    /// 31 in February 2023 gives 28 February.
    /// </summary>
    private static DateTime GetNextOccurrenceDate(int dayOfMonth, int month, int year, int interval)
    {
        var _year = year;
        var _month = month + interval;
        var _day = dayOfMonth;

        DateTime? nextOccurrenceDate = null;

        while (nextOccurrenceDate == null)
        {
            if (_month > 12)
            {
                _year++;
                _month -= 12;
            }
            else if (_month < 1)
            {
                _year--;
                _month += 12;
            }
            else
            {
                var daysInMonth = DateTime.DaysInMonth(_year, _month);

                if (dayOfMonth == LastDayOfMonth)
                {
                    _day = daysInMonth;
                }

                if (dayOfMonth > daysInMonth)
                {
                    _day = daysInMonth;
                }

                nextOccurrenceDate = new DateTime(_year, _month, _day);
            }
        }

        return nextOccurrenceDate.Value;
    }

    /// <summary>
    /// Stays in the creation month when the day is still ahead or today, else moves to the next:
    /// created 20 January with day 15 gives 15 February, created 15 January gives 15 January;
    /// LastDayOfMonth stays in the current month.
    /// </summary>
    public static CycleOccurrenceDateWithDueDate GetFirstOccurrenceDateWithDueDate(DateTime date, int dayOfMonth, int? dueDateShift)
    {
        var month = date.Month;
        if (dayOfMonth != LastDayOfMonth && (date.Day > dayOfMonth)) month++;

        var year = date.Year;
        if (month > 12)
        {
            month -= 12;
            year++;
        }

        return GetNextOccurrenceDateWithDueDate(dayOfMonth, month, year, 0, dueDateShift);
    }

    /// <summary>
    /// A null dueDateShift gives no due date, -1 gives one month minus a day later, and any other
    /// value adds days, e.g. 15 March with shift 3 gives 18 March.
    /// </summary>
    public static CycleOccurrenceDateWithDueDate GetNextOccurrenceDateWithDueDate(int dayOfMonth, int month, int year, int interval, int? dueDateShift)
    {
        var nextOccurrenceDate = GetNextOccurrenceDate(dayOfMonth, month, year, interval);
        DateTime? occurrenceDueDate = null;

        if (dueDateShift.HasValue)
        {
            if(dueDateShift == -1)
            {
                occurrenceDueDate = nextOccurrenceDate.AddMonths(1).AddDays(-1);
            }
            else
            {
                occurrenceDueDate = nextOccurrenceDate.AddDays(dueDateShift.Value);
            }
        }
      
        
        return new CycleOccurrenceDateWithDueDate(nextOccurrenceDate, occurrenceDueDate);
    }

    private static int CalculateMonthsShift(DateTime date, DateTime startDate)
    {
        // Counts whole calendar months between the two dates, including years; e.g. reminder in Dec
        // with start in Jan of the next year gives -1.
        return (date.Year - startDate.Year) * 12 + date.Month - startDate.Month;
    }

    /// <summary>
    /// For LastDayOfMonth the month's real last day is compared, e.g. 30 April matches.
    /// </summary>
    private static bool IsOccurrenceMatchingToToday(DateTime today, int day)
    {
        var dayOfMonth = day;
        if (day == LastDayOfMonth)
        {
            dayOfMonth = DateTime.DaysInMonth(today.Year, today.Month);
        }

        return today.Day == dayOfMonth;
    }
}
