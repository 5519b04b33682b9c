namespace TaskManager.EventSourcing
{
    public static class ArchiveStreamExtensions
    {
        /// <summary>
        /// An archive event carries only its stream id and version, no events of its own, so
        /// nothing is replayed: the state stays as the stream's earlier events left it. Entities
        /// that hold a handler for their own archive event type rebuild from its contents there.
        /// </summary>
        public static void RestoreStateFromEvents<T>(this EventSourcedEntity<T> entity, IArchiveStream @event)
        {
        }
    }
}
