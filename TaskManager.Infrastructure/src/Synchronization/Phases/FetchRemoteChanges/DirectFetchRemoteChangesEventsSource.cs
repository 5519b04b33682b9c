/*
 * Declares a named EventSource derived from the shared execution-time observer source keyed by
 * user id, and exposes one static Instance so callers share a single source.
 */
using System.Diagnostics.Tracing;
using Id = TaskManager.Common.Id<TaskManager.Domain.Users.User>;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

[EventSource(Name = SOURCE_NAME)]
public class DirectFetchRemoteChangesEventsSource : TaskManager.Common.Performance.EventCounters.ExecutionTimeObserverEventsSource<Id>
{
    public const string SOURCE_NAME = "ping-synchronization-direct-fetch";

    public static readonly DirectFetchRemoteChangesEventsSource Instance = new();

    public DirectFetchRemoteChangesEventsSource()
    {
    }
}
