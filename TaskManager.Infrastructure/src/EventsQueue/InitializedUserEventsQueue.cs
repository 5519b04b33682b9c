/*
 * Passes events on to the wrapped queue only when the user profile is initialized; before that,
 * EnqueueAsync completes without enqueueing, so events raised then are dropped rather than held.
 */
using System.Threading.Tasks;
using TaskManager.Application;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Queue;

namespace TaskManager.Infrastructure.EventsQueue;

public class InitializedUserEventsQueue : IEnqueueEvent
{
    private readonly IEnqueueEvent _queue;
    private readonly UserProfile _user;

    public InitializedUserEventsQueue(IEnqueueEvent queue, UserProfile user)
    {
        _queue = queue;
        _user = user;
    }
    
    public async Task EnqueueAsync(IEvent @event)
    {
        if (_user.IsInitialized is false)
        {
            return;
        }
        await _queue.EnqueueAsync(@event);
    }
}
