/*
 * Chooses which SignalR clients of a user get a message when some of that user's devices should be
 * skipped. Skipping works only when exactly one known device is excluded. In that case
 * IUserSignalrConnections lists the user's connection ids on all other devices. Every other case
 * targets all of the user's connections.
 */
using Microsoft.AspNetCore.SignalR;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.Net.SignalR;

public static class UserDevicesHubExtensions {
    public static T AllUserDevicesExcept<T>(this IHubClients<T> hubClients,
        IUserSignalrConnections userSignalrConnections, Id<User> userId,
        IReadOnlyCollection<DeviceId> excludedDevicesIds) {
        // If the external source's device is among the excluded ids, no device is skipped and the
        // whole user is targeted.
        if (excludedDevicesIds.Any(x => x == MaterializedViewChangeSourceFactory.ExternalSource.DeviceId)) {
            return hubClients.User(userId.Value);
        }

        var deviceIds = excludedDevicesIds
            .Where(x => x != DeviceId.Unknown)
            .Distinct()
            .ToList();

        // For example, [Unknown, A, A] reduces to [A] and targets the user's connections on other
        // devices, while [A, B] or an empty list target the whole user. A null result from the
        // registry, meaning the user has no entry, also falls back to the whole user.
        if (deviceIds.Count == 1
            && userSignalrConnections.GetUserConnectionsIdsExcept(userId, deviceIds.First()) is { } connectionIds) {
            return hubClients.Clients(connectionIds);
        }

        return hubClients.User(userId.Value);
    }
}
