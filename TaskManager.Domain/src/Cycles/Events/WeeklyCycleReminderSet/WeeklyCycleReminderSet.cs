/*
 * Two events setting a user's reminder in a weekly cycle, each storing the reminder as an integer
 * day shift. V1 extends the base that also keeps a concrete ReminderDate and is obsolete in favour
 * of V2. V2 extends the base holding only the cycle, issue and user ids.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles.Events.CycleReminderSet;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Cycles.Events.WeeklyCycleReminderSet;

public class WeeklyCycleReminderSetV1 : CycleReminderSetV1
{
    public int ReminderDateShift { get; protected set; }

    protected WeeklyCycleReminderSetV1()
    {
    }

    [Obsolete("Use WeeklyCycleReminderSetV2 instead")]
    public WeeklyCycleReminderSetV1(
        Id<Cycle> cycleId,
        Id<Issues.Issue> issueId,
        Id<User> userId,
        DateTime reminderDate,
        int reminderDateShift) : base(cycleId, issueId, userId, reminderDate)
    {
        ReminderDateShift = reminderDateShift;
    }
}

public class WeeklyCycleReminderSetV2 : CycleReminderSetV2
{
    public int ReminderDateShift { get; protected set; }

    protected WeeklyCycleReminderSetV2()
    {
    }

    public WeeklyCycleReminderSetV2(
        Id<Cycle> cycleId,
        Id<Issues.Issue> issueId,
        Id<User> userId,
        int reminderDateShift) : base(cycleId, issueId, userId)
    {
        ReminderDateShift = reminderDateShift;
    }
}
