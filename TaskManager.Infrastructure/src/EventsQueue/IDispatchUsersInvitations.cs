/*
 * Declares an asynchronous dispatch that takes a cancellation token and returns a Task to await.
 */
using System.Threading;
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.EventsQueue
{
    public interface IDispatchUsersInvitations
    {
        Task Dispatch(CancellationToken cancellationToken);
    }
}
