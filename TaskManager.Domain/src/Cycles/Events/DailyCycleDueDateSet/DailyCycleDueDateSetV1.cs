/*
 * Daily flavour of the due-date event, adding to the base fields the number of days by which the
 * due date is shifted.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles.Events.CycleDueDateSet;
using TaskManager.Domain.Users;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Cycles.Events.DailyCycleDueDateSet;

public class DailyCycleDueDateSetV1 : CycleDueDateSetV1
{
    public int DueDateDaysShift { get; protected set; }

    /// <summary>
    /// Obsolete without a message or error flag, so callers get a plain warning.
    /// </summary>
    [Obsolete]
    public DailyCycleDueDateSetV1(Id<Cycle> cycleId,
        Id<Issues.Issue> issueId,
        Id<User> collaboratorId,
        DateOnly dueDate,
        int dueDateDaysShift) : base(cycleId, issueId, collaboratorId, dueDate)
    {
        DueDateDaysShift = dueDateDaysShift;
    }

    protected DailyCycleDueDateSetV1()
    {
    }
}
