/*
 * Exception carrying the offending event id, with a message naming the stream type and the version
 * range.
 */
namespace TaskManager.EventSourcing
{
    public class EventIdOutOfRange(Type streamType, long eventId, int unmutatedVersion, int mutatedVersion) : Exception(
        $"EventId {eventId} has invalid value for versions range ({unmutatedVersion},{mutatedVersion}) for stream type: {streamType}")
    {
        public long EventId { get; } = eventId;
    }
}
