/*
 * Daily cycles take nothing beyond the shared cycle parameters.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues.Providers;

namespace TaskManager.Domain.Cycles;

public class DailyCycleParameters: CycleParameters
{
    
}
