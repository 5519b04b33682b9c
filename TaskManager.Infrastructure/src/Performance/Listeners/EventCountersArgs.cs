/*
 * Shared event-counter arguments that ask enabled sources to report counters every five seconds.
 */
namespace TaskManager.Infrastructure.Performance.Listeners;

public static class EventCountersArgs
{
    public static readonly System.Collections.Generic.IDictionary<string, string> Instance = new System.Collections.Generic.Dictionary<string, string>
    {
        {"EventCounterIntervalSec", "5"}
    };
}
