/*
 * Registry of SignalR connection ids kept per user and device. Registering and unregistering are
 * asynchronous, but the lookup is synchronous and returns a read-only list of the user's
 * connection ids, leaving out those of the given device.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Net.SignalR;

public interface IUserSignalrConnections
{
    Task RegisterUserConnection(Id<User> userId, DeviceId deviceId, string connectionId);

    Task UnregisterConnection(Id<User> userId, DeviceId deviceId, string connectionId);

    IReadOnlyList<string> GetUserConnectionsIdsExcept(Id<User> userId, DeviceId deviceId);
}
