/*
 * Reminder event for yearly cycles that keeps the base event's ids and concrete reminder date plus
 * an integer shift; the obsolete constructor directs callers to YearlyCycleReminderSetV2.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Cycles.Events.CycleReminderSet;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Cycles.Events.YearlyCycleReminderSet;

public class YearlyCycleReminderSetV1 : CycleReminderSetV1
{
    public int ReminderDateShift { get; protected set; }
        
    protected YearlyCycleReminderSetV1(){}

    [Obsolete("Use YearlyCycleReminderSetV2 instead")]
    public YearlyCycleReminderSetV1(Id<Cycle> cycleId, Id<Issue> issueId, Id<User> userId, DateTime reminderDate, int reminderDateShift)
        : base(cycleId, issueId, userId, reminderDate)
    {
        ReminderDateShift = reminderDateShift;
    }
}
