using System.Threading.Tasks;

namespace TaskManager.EventSourcing.StreamsSubscriptions
{
    /// <summary>
    /// Updates a stream's subscriptions with an event.
    /// </summary>
    public interface IEventStreamSubscriptions
    {
        Task UpdateAsync(StreamName streamName, string streamId, IEvent @event);
    }

    /// <summary>
    /// Subscriptions of the streams of one entity type.
    /// </summary>
    public interface IEventStreamSubscriptions<T> : IEventStreamSubscriptions
    {
    }
}
