/*
 * Tracker that does nothing and completes at once; the static Instance lets callers share one
 * object instead of allocating.
 */
using TaskManager.Common;

namespace TaskManager.EventSourcing.Store;

public class NoopStoredEventsTracker : ITrackStoredEvents
{
	public static readonly NoopStoredEventsTracker Instance = new();

	public Task EventStored(
		IEnumerable<IEvent> events,
		IIdentityEntity streamId,
		string streamName,
		Type streamType,
		string typeDiscriminator,
		int unmutatedVersion,
		int mutatedVersion,
		long commandId
	)
	{
		return Task.CompletedTask;
	}
}
