/*
 * One queued event with its numeric id and optional user id.
 */
namespace TaskManager.EventSourcing.Queue
{
    public class EventsQueueItem
    {
        public long Id { get; set; }
        public IEvent Event { get; set; }
        public string? UserId { get; set; }
    }
}
