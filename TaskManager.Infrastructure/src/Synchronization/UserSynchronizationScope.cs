/*
 * Static holder of one compile-time constant tag string.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Synchronization;

public static class UserSynchronizationScope
{
    public const string Tag = "ping:synchronization:user-profile";
}
