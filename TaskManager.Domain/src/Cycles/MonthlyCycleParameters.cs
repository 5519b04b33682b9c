/*
 * Shared cycle parameters plus a day-of-month setting.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues.Providers;

namespace TaskManager.Domain.Cycles;

public class MonthlyCycleParameters: CycleParameters
{
    public int DayOfMonth { get; set; }
}
