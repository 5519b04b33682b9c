/*
 * Receives a batch of events with its stream's id, name, type, discriminator, prior and new
 * versions and command id.
 */
using TaskManager.Common;

namespace TaskManager.EventSourcing.Store;

public interface ITrackStoredEvents
{
	Task EventStored(
		IEnumerable<IEvent> events,
		IIdentityEntity streamId,
		string streamName,
		Type streamType,
		string typeDiscriminator,
		int unmutatedVersion,
		int mutatedVersion,
		long commandId
	);
}
