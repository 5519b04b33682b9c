/*
 * Single-stream form of EventsStreamsVersionChanged: wraps one StreamVersionChangedError whose
 * expected version may be null, so handlers read Errors the same way for either.
 */
namespace TaskManager.EventSourcing
{
    public class EventStreamVersionChanged : EventsStreamsVersionChanged
    {
        public EventStreamVersionChanged(string streamId, int? expectedUnmutatedVersion, int providedUnmutatedVersion)
            : base([new()
            {
                StreamId = streamId,
                ExpectedUnmutatedVersion = expectedUnmutatedVersion,
                ProvidedUnmutatedVersion = providedUnmutatedVersion,
            }])
        {
        }
    }
}
