/*
 * Creates a RemoteEventsStreamMonitor for one user id.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Remoting;

public interface ICreateRemoteEventsStreamMonitor
{
    RemoteEventsStreamMonitor Create(Id<User> userId);
}
