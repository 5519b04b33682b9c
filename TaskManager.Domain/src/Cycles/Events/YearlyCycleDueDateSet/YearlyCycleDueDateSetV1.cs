/*
 * Event recording a yearly cycle's due date: on top of the base due-date event it holds a
 * whole-number day shift and a day-with-month-shift value, which only this type or its subclasses
 * can set.
 */
using System;
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.Cycles.Events.CycleDueDateSet;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Cycles.Events.YearlyCycleDueDateSet;

public class YearlyCycleDueDateSetV1 : CycleDueDateSetV1
{      
    public int DueDateDaysShift { get; protected set; }

    public DayWithMonthShift DueDateDay { get; protected set; }
        
    protected YearlyCycleDueDateSetV1(){}

    [Obsolete]
    public YearlyCycleDueDateSetV1(Id<Cycle> cycleId, Id<Issue> issueId, Id<User> collaboratorId, DateOnly dueDate, int dueDateDaysShift)
        : base(cycleId, issueId, collaboratorId, dueDate)
    {
        DueDateDaysShift = dueDateDaysShift;
    }
}
