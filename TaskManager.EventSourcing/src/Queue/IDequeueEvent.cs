using System.Threading.Tasks;
using TaskManager.Common;

namespace TaskManager.EventSourcing.Queue
{
    /// <summary>
    /// It is event queue interface for connection with infrastructure.
    /// </summary>
    public interface IDequeueEvent
    {
        /// <summary>
        /// Peek returns an item without removing it; call Dequeue once it is processed.
        /// </summary>
        Task<EventsQueueItem> PeekAsync();

        Task DequeueAsync(EventsQueueItem queueItem);
    }
}
