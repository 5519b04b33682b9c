/*
 * Declares an EventSource, named by SOURCE_NAME, that records execution per user id for the
 * delete-unobtainable-streams phase; the phase observes through the static Instance.
 */
using System.Diagnostics.Tracing;
using TaskManager.Common;
using TaskManager.Common.Performance.EventCounters;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Synchronization.Phases.DeleteUnobtainableStreams;

[EventSource(Name = SOURCE_NAME)]
public class DeleteUnobtainableStreamsEventsSource : ExecutionTimeObserverEventsSource<Id<User>>
{
    public const string SOURCE_NAME = "ping-synchronization-delete";

    public DeleteUnobtainableStreamsEventsSource()
    {
    }

    public static readonly DeleteUnobtainableStreamsEventsSource Instance = new();
}
