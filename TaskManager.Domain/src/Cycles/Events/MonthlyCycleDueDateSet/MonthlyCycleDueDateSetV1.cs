/*
 * Monthly flavour of the due-date event, adding a DayWithMonthShift for the due date on top of the
 * base fields. The base constructor converts the DateOnly to a DateTime first.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles.Events.CycleDueDateSet;
using TaskManager.Domain.Users;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Cycles.Events.MonthlyCycleDueDateSet;

public class MonthlyCycleDueDateSetV1 : CycleDueDateSetV1
{
    public DayWithMonthShift DueDateDay { get; protected set; }

    [Obsolete]
    public MonthlyCycleDueDateSetV1(
        Id<Cycle> cycleId,
        Id<Issues.Issue> issueId,
        Id<User> collaboratorId,
        DateOnly dueDate,
        DayWithMonthShift dueDateDay) : base(cycleId, issueId, collaboratorId, dueDate)
    {
        DueDateDay = dueDateDay;
    }

    protected MonthlyCycleDueDateSetV1()
    {
    }
}
