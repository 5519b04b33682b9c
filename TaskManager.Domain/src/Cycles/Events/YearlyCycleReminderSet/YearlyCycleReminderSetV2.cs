/*
 * Yearly reminder event that, unlike V1, passes no reminder date to its base and stores only the
 * ids and an integer reminder shift.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles.Events.CycleReminderSet;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Cycles.Events.YearlyCycleReminderSet;

public class YearlyCycleReminderSetV2: CycleReminderSetV2
{
    public int ReminderDateShift { get; protected set; }
        
    protected YearlyCycleReminderSetV2(){}

    public YearlyCycleReminderSetV2(Id<Cycle> cycleId, Id<Issue> issueId, Id<User> userId, int reminderDateShift)
        : base(cycleId, issueId, userId)
    {
        ReminderDateShift = reminderDateShift;
    }
}
