using System.Threading.Tasks;

namespace TaskManager.EventSourcing.Queue
{
    /// <summary>
    /// It is event queue interface for connection with infrastructure.
    /// </summary>
    public interface IEnqueueEvent
    {
        /// <summary>
        /// Adds an event to the infrastructure queue.
        /// </summary>
        Task EnqueueAsync(IEvent @event);   
    }
}
