/*
 * Keeps one remote-stream push service per user, created on first request by the wrapped factory
 * and reused afterwards. CreateInstance exposes the registry as a process-wide singleton. Both
 * caches use a lock-free read followed by a re-check under the shared static SyncRoot.
 */
using System.Collections.Concurrent;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Commands;

public class UsersCommandToRemoteStreamPushServiceRegistry : ICreateCommandToRemoteStreamPushService
{
    private readonly ICreateCommandToRemoteStreamPushService _userCommandToRemoteStreamPushServiceFactory;
    private readonly ConcurrentDictionary<Id<User>, IPushCommandToRemoteStream> _usersServices;

    private UsersCommandToRemoteStreamPushServiceRegistry(
        ICreateCommandToRemoteStreamPushService userCommandToRemoteStreamPushServiceFactory)
    {
        _userCommandToRemoteStreamPushServiceFactory = userCommandToRemoteStreamPushServiceFactory;
        _usersServices = new ConcurrentDictionary<Id<User>, IPushCommandToRemoteStream>();
    }

    /// <summary>
    /// The re-check under the lock means the wrapped factory runs once per user id. Entries are
    /// never removed, so a service lives as long as the registry.
    /// </summary>
    public IPushCommandToRemoteStream CreateForUser(UserProfile userProfile)
    {
        var userId = userProfile.UserId;

        if (_usersServices.TryGetValue(userId, out var service))
        {
            return service;
        }

        lock (SyncRoot)
        {
            if (_usersServices.TryGetValue(userId, out service))
            {
                return service;
            }

            service = _userCommandToRemoteStreamPushServiceFactory.CreateForUser(userProfile);
            _usersServices.TryAdd(userId, service);

            return service;
        }
    }

    private static readonly object SyncRoot = new();
    /// <summary>
    /// Volatile, so a thread that skips the lock sees a fully published registry.
    /// </summary>
    private static volatile ICreateCommandToRemoteStreamPushService Instance;

    /// <summary>
    /// Only the first call's factory is kept; later calls return the existing registry and ignore
    /// their argument.
    /// </summary>
    public static ICreateCommandToRemoteStreamPushService CreateInstance(
        ICreateCommandToRemoteStreamPushService userCommandToRemoteStreamPushServiceFactory)
    {
        if (Instance != null)
        {
            return Instance;
        }

        lock (SyncRoot)
        {
            if (Instance != null)
            {
                return Instance;
            }

            Instance = new UsersCommandToRemoteStreamPushServiceRegistry(userCommandToRemoteStreamPushServiceFactory);
        }

        return Instance;
    }
}
