/*
 * Schedules occurrences every Interval days, starting on the day the cycle is created. The
 * constructor validates the parameters, turns the issue's reminders into day offsets from the
 * first occurrence, applies DailySetV2 and then starts the cycle. GetNextOccurence later turns
 * those offsets and the optional due date shift into concrete dates for each occurrence. The
 * static helpers do the date arithmetic without needing an instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Cycles.Events.CycleDueDateRemoved;
using TaskManager.Domain.Cycles.Events.CycleReminderRemoved;
using TaskManager.Domain.Cycles.Events.DailyCycleDueDateSet;
using TaskManager.Domain.Cycles.Events.DailyCycleReminderSet;
using TaskManager.Domain.Cycles.Events.DailySet;
using TaskManager.EventSourcing;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles;

public class DailyCycle : Cycle
{
    public const string Type = "DAILY";

    public override string CycleType => Type;

    /// <summary>
    /// Day offset per user from an occurrence date to that user's reminder; it is negative when the
    /// reminder falls before the occurrence.
    /// </summary>
    public IDictionary<Id<User>, int> RemindersDatesShifts { get; protected set; } = null!;

    public DailyCycle(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }
    
    public DailyCycle(DailyCycleParameters cycle) : base(cycle.Id, cycle.Owner, cycle.Issue)
    {
        // Interval must be positive. A due date shift, when given, is checked against 0 and
        // Interval - 1, so with Interval 7 a shift of 7 is rejected.
        Assert.True<InvalidOperation>(cycle.Interval > 0, "Interval must be greater than 0");

        if (cycle.DueDateShift is not null)
        {
            Assert.ArgumentBetween<InvalidOperation>(cycle.DueDateShift.Value, 0, cycle.Interval - 1, "Due date shift out of range");
        }

        // The first occurrence falls on the creation day itself, with the time of day dropped.
        var firstOccurrenceDateWithDueDate = GetFirstOccurrenceDateWithDueDate(cycle.CreationTime.Date, cycle.DueDateShift);
        var firstOccurrenceDate = firstOccurrenceDateWithDueDate.Date;
        
        IDictionary<Id<User>, int> remindersDatesShifts = new Dictionary<Id<User>, int>();
        
        foreach (var (userId, reminder) in cycle.Issue.Reminders)
        {
            // Example: created on the 10th with a reminder on the 12th at 09:00 gives a shift of
            // 2, because the time of day is dropped on both sides.
            remindersDatesShifts[userId] = (int)(reminder.ReminderDate.Date - firstOccurrenceDate).TotalDays;
        }
        
        // DailySetV2 must be applied before Start, because Start calls GetNextOccurence, which
        // reads Interval, DueDateShift and RemindersDatesShifts.
        Apply(new DailySetV2(cycle.Id, cycle.DueDateShift, remindersDatesShifts, cycle.Interval));
        Start(cycle.CreationTime);
    }

    private void When(DailySetV2 dailySet)
    {
        DueDateShift = dailySet.DueDateShift;
        RemindersDatesShifts = dailySet.RemindersDatesShifts;
        Interval = dailySet.Interval;
    }

    protected override CycleOccurence GetNextOccurence(DateTime lastOccurenceDate, bool isFirst = false)
    {
        // Drops the time of day, and skips the interval for the first occurrence. Example: from
        // the 10th at 15:00 with Interval 3 and DueDateShift 1, the occurrence is the 13th at
        // midnight and due on the 14th, with the next one on the 16th; a reminder shift of -1
        // gives the 12th.
        var occurenceDateAndDueDate = GetNextOccurrenceDateWithDueDate(lastOccurenceDate.Date, isFirst ? 0 : Interval, DueDateShift);
        
        IDictionary<Id<User>, DateTime> reminders = new Dictionary<Id<User>, DateTime>();

        foreach (var (userId, shift) in RemindersDatesShifts)
        {
            reminders[userId] = occurenceDateAndDueDate.Date.AddDays(shift);
        }

        var nextOccurenceDate = GetNextOccurrenceDate(occurenceDateAndDueDate.Date, Interval);

        return BuildOccurence(occurenceDateAndDueDate.Date, nextOccurenceDate, reminders, occurenceDateAndDueDate.DueDate);
    }

    private void When(DailyCycleDueDateSetV1 dailyCycleDueDateSet)
    {
        
    }

    private void When(CycleDueDateRemovedV1 cycleDueDateRemoved)
    {
        
    }

    public override void SetReminder(Collaborator user, DateTime reminder, DateTime reminderSetTime)
    {
        // The offset is measured from the occurrence computed from the time the reminder is set,
        // which is one interval after that day.
        var occurence = GetNextOccurence(reminderSetTime);
        // Only the reminder's calendar day counts, so a time of day does not change the offset.
        var reminderDateShift = (int)(reminder.Date - occurence.Date).TotalDays;
        Apply(new DailyCycleReminderSetV1(Id, IssueId, user.UserId, reminderDateShift));
    }

    private void When(DailyCycleReminderSetV1 dailyCycleReminderSet)
    {
        // Overwrites any earlier shift for the same user.
        RemindersDatesShifts[dailyCycleReminderSet.UserId] = dailyCycleReminderSet.ReminderDateShift;
    }

    public override void RemoveReminder(Collaborator editor)
    {
        // The event is applied even when the user has no reminder; the handler then leaves the map
        // unchanged.
        Apply(new CycleReminderRemovedV2(Id, IssueId, editor.UserId));
    }
    
    private void When(CycleReminderRemovedV2 cycleReminderRemoved)
    {
        if (RemindersDatesShifts.ContainsKey(cycleReminderRemoved.UserId))
        {
            RemindersDatesShifts.Remove(cycleReminderRemoved.UserId);
        }
    }

    /// <summary>
    /// Keeps the time of day of the given date.
    /// </summary>
    public static DateTime GetNextOccurrenceDate(DateTime date, int interval)
    {
        return date.AddDays(interval);
    }
    
    public static CycleOccurrenceDateWithDueDate GetFirstOccurrenceDateWithDueDate(DateTime date, int? dueDateShift)
    {
        return GetNextOccurrenceDateWithDueDate(date, 0, dueDateShift);
    }
    
    /// <summary>
    /// The due date is the occurrence date plus the shift, or null when no shift is set; an
    /// interval of 0 keeps the given date.
    /// </summary>
    public static CycleOccurrenceDateWithDueDate GetNextOccurrenceDateWithDueDate(DateTime date, int interval, int? dueDateShift)
    {
        var nextOccurrenceDate = GetNextOccurrenceDate(date, interval);
        DateTime? dueDate = null;
        if (dueDateShift is not null)
        {
            dueDate = nextOccurrenceDate.AddDays(dueDateShift.Value);
        }

        return new CycleOccurrenceDateWithDueDate(nextOccurrenceDate, dueDate);
    }


}
