/*
 * Connection registry that keeps nothing: registering and unregistering complete immediately, and
 * the lookup of a user's other connections returns null rather than an empty list, so callers must
 * handle null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Net.SignalR;

public class NoOpUserSignalrConnectionsRegistry : IUserSignalrConnections
{
    public Task RegisterUserConnection(Id<User> userId, DeviceId deviceId, string connectionId)
    {
        return Task.CompletedTask;
    }

    public Task UnregisterConnection(Id<User> userId, DeviceId deviceId, string connectionId)
    {
        return Task.CompletedTask;
    }

    public IReadOnlyList<string>? GetUserConnectionsIdsExcept(Id<User> userId, DeviceId deviceId)
    {
        return null;
    }
}
