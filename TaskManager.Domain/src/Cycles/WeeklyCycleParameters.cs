/*
 * Shared cycle parameters plus a read-only collection of days of the week.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues.Providers;

namespace TaskManager.Domain.Cycles;

public class WeeklyCycleParameters: CycleParameters
{
    public IReadOnlyCollection<DayOfWeek> DaysOfWeek { get; set; } = null!;
}
