/*
 * Works out yearly occurrence dates of a cycle for a fixed month and day, each with an optional
 * due date and per-user reminder dates. The constructor checks its parameters, finds the first
 * occurrence, turns the issue's reminders into day offsets from it and applies DayAndMonthSetV2.
 * Day, Month, Interval, DueDateShift and the offsets change only in the When handlers, so
 * replaying a stream rebuilds the same state. GetNextOccurence calls
 * GetNextOccurrenceDateWithDueDate, which wraps GetNextOccurrenceDate, then adds each stored
 * offset to the found date and computes the occurrence after it. Setting and removing reminders
 * are recorded as events and applied to the offsets dictionary.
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
using TaskManager.Domain.Cycles.Events.DayAndMonthSet;
using TaskManager.Domain.Cycles.Events.YearlyCycleDueDateSet;
using TaskManager.Domain.Cycles.Events.YearlyCycleReminderSet;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.Domain.Cycles.Exceptions;

namespace TaskManager.Domain.Cycles;

public class YearlyCycle : Cycle
{
    /// <summary>
    /// Sentinel for Day meaning the month's last day; it is resolved each year, so February gives
    /// 28 or 29.
    /// </summary>
    public const int LastDayOfMonth = -1;
    
    /// <summary>
    /// Same value as the dueDateShift that GetNextOccurrenceDateWithDueDate turns into one month
    /// after the occurrence, less a day.
    /// </summary>
    public const int DueDateInAMonth = -1;

    public int Day { get; protected set; }
    
    public int Month { get; protected set; }
    
    /// <summary>
    /// Maps each user to a reminder offset in days from an occurrence date, negative for reminders
    /// before it; null until DayAndMonthSetV2 is applied.
    /// </summary>
    public IDictionary<Id<User>, int> RemindersDatesShifts { get; protected set; } = null!;

    public const string Type = "YEARLY";
    
    public YearlyCycle(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    public YearlyCycle(YearlyCycleParameters cycle) : base(cycle.Id, cycle.Owner, cycle.Issue)
    {
        Assert.True<InvalidOperation>(cycle.Interval > 0, "Interval must be greater than 0");
        if (cycle.DueDateShift != null)
        {
            Assert.ArgumentBetween<InvalidOperation>((int)cycle.DueDateShift, -1, 28, "Due date shift out of range");
        }
        Assert.True<InvalidMonth>(cycle.Month >= 1 && cycle.Month <= 12);
        // Unlike monthly cycles, days up to 31 are allowed; a day longer than the month is clamped
        // to its last day when dates are built.
        Assert.True<InvalidDay>(cycle.DayOfMonth == LastDayOfMonth || (cycle.DayOfMonth >= 1 && cycle.DayOfMonth <= 31), 31);

        // The interval is passed but isFirst is true, so a matching creation date yields that same
        // date.
        var firstOccurrenceDate = GetFirstOccurrenceDateWithDueDate(cycle.CreationTime.Date, cycle.Month, cycle.DayOfMonth, cycle.Interval, cycle.DueDateShift).Date;
        IDictionary<Id<User>, int> reminderDict = new Dictionary<Id<User>, int>();
        foreach (var reminderKeyValue in cycle.Issue.Reminders)
        {
            var reminder = reminderKeyValue.Value;
            // Only calendar days count; e.g. a reminder on 10 Jun with the first occurrence on 15
            // Jun stores -5.
            reminderDict[reminderKeyValue.Key] = (reminder.ReminderDate.Date - firstOccurrenceDate).Days;
        }
            
        Apply(new DayAndMonthSetV2(cycle.Id, cycle.DayOfMonth, cycle.Month, cycle.DueDateShift, reminderDict, cycle.Interval));
        Start(cycle.CreationTime);
    }

    /// <summary>
    /// The only handler that sets Day and Month; a stream without DayAndMonthSetV2 leaves them at
    /// 0.
    /// </summary>
    private void When(DayAndMonthSetV2 dayAndMonthSet)
    {
        Day = dayAndMonthSet.Day;
        Month = dayAndMonthSet.Month;
        DueDateShift = dayAndMonthSet.DueDateShift;
        RemindersDatesShifts = dayAndMonthSet.RemindersDatesShifts;
        Interval = dayAndMonthSet.Interval;
    }

    public override string CycleType
    {
        get { return Type; }
    }
    
    protected override CycleOccurence GetNextOccurence(DateTime lastOccurenceDate, bool isFirst = false)
    {
        // The interval is applied only if the date is not already before this year's occurrence.
        var occurrenceDateWithDueDate = GetNextOccurrenceDateWithDueDate(lastOccurenceDate, Month, Day, Interval, DueDateShift, isFirst);
        
        var occurrenceDateWithDueDateForReminderDate = new Dictionary<Id<User>, DateTime>();
        // Guards against a cycle whose state has not yet been set by DayAndMonthSetV2.
        if (RemindersDatesShifts != null)
        {
            foreach (var reminderShiftInDays in RemindersDatesShifts)
            {
                occurrenceDateWithDueDateForReminderDate.Add(reminderShiftInDays.Key, occurrenceDateWithDueDate.Date.AddDays(reminderShiftInDays.Value));
            }
        }
        // Called without isFirst, so the following date lies strictly after the occurrence; e.g.
        // 15 Jun 2024 with interval 2 gives 15 Jun 2026.
        var occurenceNextDateWithShift = GetNextOccurrenceDate(occurrenceDateWithDueDate.Date, Month, Day, Interval);
        return BuildOccurence(occurrenceDateWithDueDate.Date, occurenceNextDateWithShift, occurrenceDateWithDueDateForReminderDate, occurrenceDateWithDueDate.DueDate);
    }

    private void When(YearlyCycleDueDateSetV1 yearlyCycleDueDateSet)
    {
    }

    private void When(CycleDueDateRemovedV1 cycleDueDateRemoved)
    {
    }

    public override void SetReminder(Collaborator user, DateTime reminder, DateTime reminderSetTime)
    {
        // The offset is taken from the next occurrence after reminderSetTime, which can differ
        // from the first occurrence the constructor used.
        var occurence = GetNextOccurence(reminderSetTime);
        var reminderDateShiftInDays = (int)(reminder.Date - occurence.Date).TotalDays;
        Apply(new YearlyCycleReminderSetV2(Id, IssueId, user.UserId, reminderDateShiftInDays));
    }

    /// <summary>
    /// Overwrites any earlier offset for the user, so each user keeps at most one reminder.
    /// </summary>
    private void When(YearlyCycleReminderSetV1 cycleReminderSet)
    {
        RemindersDatesShifts[cycleReminderSet.UserId] = cycleReminderSet.ReminderDateShift;
    }
    
    private void When(YearlyCycleReminderSetV2 cycleReminderSet)
    {
        RemindersDatesShifts[cycleReminderSet.UserId] = cycleReminderSet.ReminderDateShift;
    }
    
    public override void RemoveReminder(Collaborator editor)
    {
        Apply(new CycleReminderRemovedV2(Id, IssueId, editor.UserId));
    }

    /// <summary>
    /// V1 and V2 are handled alike so older streams still replay; removing a user with no reminder
    /// does nothing.
    /// </summary>
    private void When(CycleReminderRemovedV1 cycleReminderRemoved)
    {
        if (RemindersDatesShifts.ContainsKey(cycleReminderRemoved.UserId))
        {
            RemindersDatesShifts.Remove(cycleReminderRemoved.UserId);
        }
    }

    private void When(CycleReminderRemovedV2 cycleReminderRemoved)
    {
        if (RemindersDatesShifts.ContainsKey(cycleReminderRemoved.UserId))
        {
            RemindersDatesShifts.Remove(cycleReminderRemoved.UserId);
        }
    }

    /// <summary>
    /// If the target month/day is still ahead this year, yearShift is 1 and year starts one back,
    /// so the first pass lands in the current year.
    /// </summary>
    public static DateTime GetNextOccurrenceDate(DateTime date, int month, int day, int interval, bool isFirst = false)
    {
        // Only the month is compared when month is earlier; a later month with an earlier day also
        // gets yearShift 1 via the day check.
        var yearShift = 
            month < date.Month ? 1 : 
                (day != LastDayOfMonth && day < date.Day ? 1 : 
                    (isFirst && IsOccurrenceMatchingToToday(date, day, month) ? 
                        0 : interval));
        // E.g. date 10 Mar 2024, target 15 Jun, interval 2: yearShift is 2, year starts at 2022
        // and the first pass builds 15 Jun 2024. For target 5 Jan, yearShift is 1, so the loop
        // builds 5 Jan 2024, which is not after the date, then 5 Jan 2025, whatever the interval.
        var year = date.Year - yearShift;

        var _month = month;
        var _day = day;

        DateTime? nextOccurrenceDate = null;

        while (nextOccurrenceDate == null)
        {
            year += yearShift;
            // Clamping is recomputed each year, so 29 Feb resolves to 28 Feb in non-leap years.
            _day = day;
            if (day == LastDayOfMonth || day > DateTime.DaysInMonth(year, _month))
            {
                _day = DateTime.DaysInMonth(year, _month);
            }

            var _newOccurrenceDate = new DateTime(year, _month, _day);
            // Loops by yearShift until strictly after date; on the first pass the same day counts
            // too.
            if (_newOccurrenceDate > date || (isFirst && _newOccurrenceDate == date.Date))
            {
                nextOccurrenceDate = _newOccurrenceDate;
            }
        }

        return nextOccurrenceDate.Value;
    }

    /// <summary>
    /// Passes isFirst, so a creation date that is itself the occurrence yields that date rather
    /// than one Interval later.
    /// </summary>
    public static CycleOccurrenceDateWithDueDate GetFirstOccurrenceDateWithDueDate(DateTime date, int month, int day, int interval, int? dueDateShift)
    {
        return GetNextOccurrenceDateWithDueDate(date, month, day, interval, dueDateShift, true);
    }

    public static CycleOccurrenceDateWithDueDate GetNextOccurrenceDateWithDueDate(DateTime date, int month, int day, int interval, int? dueDateShift, bool isFirst = false)
    {
        var nextOccurrenceDate = GetNextOccurrenceDate(date, month, day, interval, isFirst);
        DateTime? occurrenceDueDate = null;

        if (dueDateShift.HasValue)
        {
            if(dueDateShift == -1)
            {
                // AddMonths clamps to the next month's length; e.g. 31 Jan 2024 becomes 29 Feb,
                // then 28 Feb.
                occurrenceDueDate = nextOccurrenceDate.AddMonths(1).AddDays(-1);
            }
            else
            {
                // Any other shift adds that many days; e.g. 15 Jun with shift 10 gives 25 Jun.
                occurrenceDueDate = nextOccurrenceDate.AddDays(dueDateShift.Value);
            }
        }
        
        return new CycleOccurrenceDateWithDueDate(nextOccurrenceDate, occurrenceDueDate);
    }

    /// <summary>
    /// Called only when isFirst is set, so a cycle created on its own month and day starts that
    /// day.
    /// </summary>
    private static bool IsOccurrenceMatchingToToday(DateTime today, int day, int month)
    {
        var dayOfMonth = day;
        if (day == LastDayOfMonth)
        {
            dayOfMonth = DateTime.DaysInMonth(today.Year, today.Month);
        }

        // Both day and month must match; a LastDayOfMonth cycle matches only on the final day of
        // its own month.
        return today.Day == dayOfMonth && today.Month == month;
    }
}
