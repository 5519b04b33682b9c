/*
 * Sets a user's reminder in a daily cycle, storing the reminder as a day shift on top of the V2
 * base, which has no concrete reminder date.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles.Events.CycleReminderSet;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Cycles.Events.DailyCycleReminderSet;

public class DailyCycleReminderSetV1 : CycleReminderSetV2
{
    public int ReminderDateShift { get; protected set; }

    protected DailyCycleReminderSetV1()
    {
    }

    public DailyCycleReminderSetV1(
        Id<Cycle> cycleId,
        Id<Issues.Issue> issueId,
        Id<User> userId,
        int reminderDateShift) : base(cycleId, issueId, userId)
    {
        ReminderDateShift = reminderDateShift;
    }
}
