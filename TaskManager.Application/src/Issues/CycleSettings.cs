/*
 * Recurrence settings for an issue: a cycle type and interval, optional weekday, day-of-month and
 * month rules, an existing cycle id and an optional due-date shift.
 */
using TaskManager.Common;
using System;
using System.Collections.Generic;

namespace TaskManager.Application.Issues;

public class CycleSettings
{
    public CycleType CycleType { get; set; }
    public IReadOnlyCollection<DayOfWeek>? DaysOfWeek { get; set; }
    public bool? FirstDayOfMonth { get; set; }
    public bool? LastDayOfMonth { get; set; }
    public int? DayOfMonth { get; set; }
    public int? MonthOfYear { get; set; }
    public Id<Domain.Cycles.Cycle>? CycleId { get; set; }
    public int Interval { get; set; }
    public int? DueDateShift { get; set; }
    public bool? DueDateInAMonth { get; set; }

    /// <summary>
    /// True when DueDateInAMonth is true or DueDateShift is set at all, so a shift of 0 still
    /// counts; both null gives false.
    /// </summary>
    public bool HasDueDateShift => (DueDateInAMonth ?? false) || DueDateShift is not null;
}
