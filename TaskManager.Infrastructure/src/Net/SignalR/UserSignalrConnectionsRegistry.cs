/*
 * Keeps a process-wide map from user to device to SignalR connection ids, shared through the
 * single Instance. Registration creates missing levels on demand. Unregistration removes one
 * connection, then prunes the device entry and then the user entry once each becomes empty.
 * GetUserConnectionsIdsExcept lists a user's connections on every device but one, which
 * UserDevicesHubExtensions uses to skip a device.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Net.SignalR;

public class UserSignalrConnectionsRegistry : IUserSignalrConnections {
    public static readonly IUserSignalrConnections Instance = new UserSignalrConnectionsRegistry();

    /// <summary>
    /// ConcurrentBag allows duplicates, so registering the same connection twice stores it twice
    /// and needs two unregistrations to clear it.
    /// </summary>
    private readonly ConcurrentDictionary<Id<User>, ConcurrentDictionary<DeviceId, ConcurrentBag<string>>>
        UsersConnections = new();

    private UserSignalrConnectionsRegistry() { }

    public Task RegisterUserConnection(Id<User> userId, DeviceId deviceId, string connectionId) {
        UsersConnections.GetOrAdd(userId, _ => new ConcurrentDictionary<DeviceId, ConcurrentBag<string>>())
            .GetOrAdd(deviceId, _ => new ConcurrentBag<string>())
            .Add(connectionId);

        return Task.CompletedTask;
    }

    public Task UnregisterConnection(Id<User> userId, DeviceId deviceId, string connectionId) {
        // The && chain stops at the first false step: an unknown user, device or connection
        // changes nothing, and a device or user entry is removed only once it is empty.
        if (UsersConnections.TryGetValue(userId, out var devicesConnections)
            && devicesConnections.TryGetValue(deviceId, out var deviceConnections)
            && TryRemoveConnection(deviceConnections, connectionId)
            && deviceConnections.IsEmpty
            && devicesConnections.TryRemove(deviceId, out _)
            && devicesConnections.IsEmpty) {
            UsersConnections.TryRemove(userId, out _);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// ConcurrentBag cannot remove a chosen item, so this takes items until it finds the id and
    /// then puts the others back. The lock serializes removals on the same bag. For example,
    /// removing b from {a, b, c} may take c and then b, re-add c, and leave a and c. Only one copy
    /// of a duplicated id is removed.
    /// </summary>
    private static bool TryRemoveConnection(ConcurrentBag<string> bag, string connectionId) {
        lock (bag) {
            var others = new List<string>();
            var removed = false;
            while (bag.TryTake(out var id)) {
                if (id == connectionId) {
                    removed = true;
                    break;
                }
                others.Add(id);
            }
            foreach (var id in others) {
                bag.Add(id);
            }
            return removed;
        }
    }

    /// <summary>
    /// Returns null when the user has no entry, which callers can tell apart from an empty list;
    /// otherwise it returns a read-only copy of the ids on every device except deviceId.
    /// </summary>
    public IReadOnlyList<string> GetUserConnectionsIdsExcept(Id<User> userId, DeviceId deviceId) =>
        UsersConnections.TryGetValue(userId, out var devicesConnections)
            ? new ReadOnlyCollection<string>(
                devicesConnections.Where(x => x.Key != deviceId)
                    .SelectMany(x => x.Value)
                    .ToList()
            )
            : null;
}
