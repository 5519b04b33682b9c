/*
 * Two events setting a user's reminder in a monthly cycle, both storing the reminder day as a
 * DayWithMonthShift. V1 builds on the base that also records a concrete ReminderDate, and its
 * constructor is obsolete in favour of V2. V2 builds on the base holding only the cycle, issue and
 * user ids.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles.Events.CycleReminderSet;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Cycles.Events.MonthlyCycleReminderSet;

public class MonthlyCycleReminderSetV1 : CycleReminderSetV1
{
    public DayWithMonthShift ReminderDay { get; protected set; }

    protected MonthlyCycleReminderSetV1()
    {
    }

    [Obsolete("Use MonthlyCycleReminderSetV2 instead")]
    public MonthlyCycleReminderSetV1(
        Id<Cycle> cycleId,
        Id<Issues.Issue> issueId,
        Id<User> userId,
        DateTime reminderDate,
        DayWithMonthShift reminderDayShift) : base(cycleId, issueId, userId, reminderDate)
    {
        ReminderDay = reminderDayShift;
    }
}

public class MonthlyCycleReminderSetV2 : CycleReminderSetV2
{
    public DayWithMonthShift ReminderDay { get; protected set; }

    protected MonthlyCycleReminderSetV2()
    {
    }

    public MonthlyCycleReminderSetV2(
        Id<Cycle> cycleId,
        Id<Issues.Issue> issueId,
        Id<User> userId,
        DayWithMonthShift reminderDayShift) : base(cycleId, issueId, userId)
    {
        ReminderDay = reminderDayShift;
    }
}
