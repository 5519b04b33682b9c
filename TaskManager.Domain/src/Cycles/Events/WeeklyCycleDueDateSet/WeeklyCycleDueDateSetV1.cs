/*
 * Weekly flavour of the due-date event: the constructor passes the ids and DateOnly due date to
 * the base and stores the day shift in DueDateDaysShift.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles.Events.CycleDueDateSet;
using TaskManager.Domain.Users;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Cycles.Events.WeeklyCycleDueDateSet;

public class WeeklyCycleDueDateSetV1 : CycleDueDateSetV1
{
    /// <summary>
    /// Obsolete without a message, so calls only produce a compiler warning.
    /// </summary>
    [Obsolete]
    public WeeklyCycleDueDateSetV1(
        Id<Cycle> cycleId,
        Id<Issues.Issue> issueId,
        Id<User> collaboratorId,
        DateOnly dueDate,
        int dueDateDaysShift) : base(cycleId, issueId, collaboratorId, dueDate)
    {
        DueDateDaysShift = dueDateDaysShift;
    }

    public int DueDateDaysShift { get; protected set; }
    public DayWithMonthShift DueDateDay { get; protected set; }

    protected WeeklyCycleDueDateSetV1()
    {
    }
}
