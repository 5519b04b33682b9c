/*
 * Subscription updaters that discard every stream update: both the plain and the generic form
 * return an already completed task without reading their arguments, so awaiting callers continue
 * at once.
 */
namespace TaskManager.EventSourcing.StreamsSubscriptions
{
    public sealed class NoOpEventsStreamSubscriptions : IEventStreamSubscriptions
    {
        public Task UpdateAsync(StreamName streamName, string streamId, IEvent @event)
        {
            return Task.CompletedTask;
        }
    }

    public sealed class NoOpEventsStreamSubscriptions<T> : IEventStreamSubscriptions<T>
    {
        public Task UpdateAsync(StreamName streamName, string streamId, IEvent @event)
        {
            return Task.CompletedTask;
        }
    }
}
