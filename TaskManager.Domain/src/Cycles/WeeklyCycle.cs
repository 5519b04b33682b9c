/*
 * Event-sourced cycle that recurs on chosen weekdays every Interval weeks, with an optional due
 * date and per-user reminders stored as day offsets. The constructor validates input, measures the
 * issue's reminders from the first occurrence and applies one DaysOfWeekSetV1 event. The When
 * handlers rebuild the weekdays, due-date shift, reminder offsets and interval. GetNextOccurence
 * combines that state with the static helpers to build the occurrence, its due date, the following
 * date and the reminder dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Common.Types;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Cycles.Events;
using TaskManager.Domain.Cycles.Events.CycleDueDateRemoved;
using TaskManager.Domain.Cycles.Events.CycleReminderRemoved;
using TaskManager.Domain.Cycles.Events.DaysOfWeekSet;
using TaskManager.Domain.Cycles.Events.WeeklyCycleDueDateSet;
using TaskManager.Domain.Cycles.Events.WeeklyCycleReminderSet;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Cycles;

public class WeeklyCycle : Cycle
{
    /// <summary>
    /// Same meaning as in MonthlyCycle: a due-date shift of -1 puts the due date one month minus a
    /// day after the occurrence.
    /// </summary>
    public const int DueDateInAMonth = -1;

    public IReadOnlyCollection<DayOfWeek> DaysOfWeek { get; protected set; } = null!;
    
    /// <summary>
    /// Per user, the reminder's offset in days from the occurrence date; negative offsets fall
    /// before it.
    /// </summary>
    public IDictionary<Id<User>, int> RemindersDatesShifts { get; protected set; } = null!;

    public const string Type = "WEEKLY";
    
    public WeeklyCycle(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    public WeeklyCycle(WeeklyCycleParameters cycle) : base(cycle.Id, cycle.Owner, cycle.Issue)
    {
        Assert.True<InvalidOperation>(cycle.Interval > 0, "Interval must be greater than 0");
        if (cycle.DueDateShift != null)
        {
            // From interval 5 up the shift may range from -1 to 28; below that it must fit inside
            // the cycle, e.g. interval 2 allows 0 to 13 days.
            if (cycle.Interval >= 5)
            {
                Assert.ArgumentBetween<InvalidOperation>(cycle.DueDateShift.Value, -1, 28, "Due date shift out of range");
            }
            else
            {
                Assert.ArgumentBetween<InvalidOperation>(cycle.DueDateShift.Value, 0, cycle.Interval * 7 - 1, "Due date shift out of range");
            }
        }
        
        // With interval 0 the creation day itself is the first occurrence when its weekday is
        // chosen.
        var firstOccurrenceDate = GetFirstOccurrenceDateWithDueDate(cycle.CreationTime.Date, cycle.DaysOfWeek, cycle.DueDateShift).Date;
        IDictionary<Id<User>, int> reminderDict = new Dictionary<Id<User>, int>();
        foreach (var reminderKeyValue in cycle.Issue.Reminders)
        {
            var reminder = reminderKeyValue.Value;
            // Offsets count calendar days only, e.g. a reminder two days before the first
            // occurrence is stored as -2.
            reminderDict[reminderKeyValue.Key] = (reminder.ReminderDate.Date - firstOccurrenceDate).Days;
        }
            
        Apply(new DaysOfWeekSetV1(cycle.Id, cycle.DaysOfWeek, cycle.DueDateShift, reminderDict, cycle.Interval));
        Start(cycle.CreationTime);
    }

    private void When(DaysOfWeekSetV1 daysOfWeekSet)
    {
        DaysOfWeek = daysOfWeekSet.DaysOfWeek;
        DueDateShift = daysOfWeekSet.DueDateShift;
        RemindersDatesShifts = daysOfWeekSet.RemindersDatesShifts;
        Interval = daysOfWeekSet.Interval;
    }

    public override string CycleType => WeeklyCycle.Type;
        
    protected override CycleOccurence GetNextOccurence(DateTime dateTime, bool isFirst = false)
    {
        // On the first call a matching weekday keeps the start day itself; otherwise Interval
        // moves the date forward.
        var occurenceDateWithDueDate = GetNextOccurrenceDateWithDueDate(dateTime.Date, DaysOfWeek, isFirst && IsOccurrenceMatchingToToday(dateTime, DaysOfWeek) ? 0 : Interval, DueDateShift);
        
        var occurrenceDateWithDueDateForReminderDate = new Dictionary<Id<User>, DateTime>();
        foreach (var reminderShiftInDays in RemindersDatesShifts)
        {
            occurrenceDateWithDueDateForReminderDate[reminderShiftInDays.Key] = occurenceDateWithDueDate.Date.AddDays(reminderShiftInDays.Value);
        }
        // The following date starts from this occurrence, which is always a chosen weekday, so the
        // Interval gap applies.
        var occurenceNextDateWithShift = GetNextOccurrenceDate(occurenceDateWithDueDate.Date, DaysOfWeek, Interval);
        return BuildOccurence(occurenceDateWithDueDate.Date, occurenceNextDateWithShift, occurrenceDateWithDueDateForReminderDate, occurenceDateWithDueDate.DueDate);
    }

    private void When(WeeklyCycleDueDateSetV1 weeklyCycleDueDateSet)
    {
    }

    private void When(CycleDueDateRemovedV1 cycleDueDateRemoved)
    {
    }

    public override void SetReminder(Collaborator user, DateTime reminder, DateTime reminderSetTime)
    {
        // The reminder is measured from the occurrence after reminderSetTime, and GetNextOccurence
        // adds the same offset to every later occurrence.
        var occurence = GetNextOccurence(reminderSetTime);
        // Only the reminder's calendar day counts, so a time of day does not change the offset.
        var reminderDateShift = (int)(reminder.Date - occurence.Date).TotalDays;
        Apply(new WeeklyCycleReminderSetV2(Id, IssueId, user.UserId, reminderDateShift));
    }

    private void When(WeeklyCycleReminderSetV1 cycleReminderSet)
    {
        RemindersDatesShifts[cycleReminderSet.UserId] = cycleReminderSet.ReminderDateShift;
    }
    
    private void When(WeeklyCycleReminderSetV2 cycleReminderSet)
    {
        RemindersDatesShifts[cycleReminderSet.UserId] = cycleReminderSet.ReminderDateShift;
    }
    
    public override void RemoveReminder(Collaborator editor)
    {
        Apply(new CycleReminderRemovedV2(Id, IssueId, editor.UserId));
    }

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
    /// Searches from the day after date for the nearest chosen weekday, wrapping to the smallest
    /// one; if date is itself chosen, Interval-1 extra weeks are added. E.g. Monday and Thursday,
    /// date Monday, interval 2: tomorrow is Tuesday, Thursday is 2 days ahead, plus 7 gives
    /// Thursday of next week.
    /// </summary>
    public static DateTime GetNextOccurrenceDate(DateTime date, IReadOnlyCollection<DayOfWeek> daysOfWeek, int interval)
    {
        if (interval == 0 && daysOfWeek.Any(x => x == date.DayOfWeek))
        {
            return date;
        }

        var tomorrow = date.AddDays(1);
        // Min() is evaluated as the fallback even when a match exists, so an empty weekday set
        // throws.
        var days = ((int)daysOfWeek.Order().FirstOrDefault(x => x >= tomorrow.DayOfWeek, daysOfWeek.Min()) - 
            (int)tomorrow.DayOfWeek + 7) % 7;
        if (daysOfWeek.Any(x => x == date.DayOfWeek)) // close gap between current and next occurence dates
        {
            days += (interval - 1) * 7;
        }
        return tomorrow.AddDays(days);
    }

    public static CycleOccurrenceDateWithDueDate GetFirstOccurrenceDateWithDueDate(DateTime date, IReadOnlyCollection<DayOfWeek> daysOfWeek, int? dueDateShift)
    {
        return GetNextOccurrenceDateWithDueDate(date, daysOfWeek, 0, dueDateShift);
    }

    /// <summary>
    /// A null shift gives no due date; -1 gives one month minus a day after the occurrence; other
    /// values add that many days.
    /// </summary>
    public static CycleOccurrenceDateWithDueDate GetNextOccurrenceDateWithDueDate(DateTime date, IReadOnlyCollection<DayOfWeek> daysOfWeek, int interval, int? dueDateShift)
    {
        var nextOccurrenceDate = GetNextOccurrenceDate(date, daysOfWeek, interval);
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

    private static bool IsOccurrenceMatchingToToday(DateTime today, IReadOnlyCollection<DayOfWeek> daysOfWeek)
    {
        return daysOfWeek.Any(x => x == today.DayOfWeek);
    }
    
}
