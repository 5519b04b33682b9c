/*
 * Shared cycle parameters plus a month and a day-of-month setting.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues.Providers;

namespace TaskManager.Domain.Cycles;

public class YearlyCycleParameters: CycleParameters
{
    public int Month { get; set; }
    public int DayOfMonth { get; set; }
}
