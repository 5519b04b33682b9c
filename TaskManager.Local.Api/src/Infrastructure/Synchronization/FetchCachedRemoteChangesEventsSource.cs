/*
 * Event source whose single shared instance times the cached-fetch step per user, using the
 * execution-time counters of its generic base keyed by Id<User>.
 */
using System.Diagnostics.Tracing;
using TaskManager.Common;
using TaskManager.Common.Performance.EventCounters;
using TaskManager.Domain.Users;

namespace TaskManager.Local.Api.Infrastructure.Synchronization;

[EventSource(Name = SOURCE_NAME)]
public class FetchCachedRemoteChangesEventsSource : ExecutionTimeObserverEventsSource<Id<User>>
{
    public const string SOURCE_NAME = "ping-synchronization-fetch-cached-changes";

    public static readonly FetchCachedRemoteChangesEventsSource Instance = new();
}
