/*
 * Thrown by Cycle.Perform when a computed next occurrence date is not after the previous one; the
 * message lists the cycle, both dates and the performed date.
 */
using System;
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Cycles;

public class InfiniteCycleOccurrencesDetected: Exception
{
    public InfiniteCycleOccurrencesDetected(IIdentityEntity cycleId, DateTime occurrenceDate, DateTime nextOccurenceDate, DateTime executedAt) : base($"Infinite occurrences loop detected for cycle {cycleId}. OccurrenceDate={occurrenceDate}, NextOccurrenceDate={nextOccurenceDate}, ExecutedAt={executedAt}")
    {
    }
}
