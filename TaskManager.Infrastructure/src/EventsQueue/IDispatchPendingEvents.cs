/*
 * Declares a synchronous dispatch operation whose only input is a cancellation token.
 */
using System.Threading;

namespace TaskManager.Infrastructure.EventsQueue
{
    public interface IDispatchPendingEvents
    {
        void Dispatch(CancellationToken cancellationToken);
    }
}
