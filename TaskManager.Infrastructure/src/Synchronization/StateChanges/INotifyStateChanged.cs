/*
 * Declares an asynchronous notification that a given user's state has changed.
 */
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Synchronization.StateChanges;

public interface INotifyStateChanged
{
    Task NotifyStateChanged(Id<User> userId);
}
