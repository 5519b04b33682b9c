/*
 * Declares an EventSource named by SOURCE_NAME, inheriting execution-time measurement over
 * Id<User> values; IgnoreUserMigrationGuardMiddleware times its path check through the shared
 * Instance.
 */
using System.Diagnostics.Tracing;
using TaskManager.Common;
using TaskManager.Common.Performance.EventCounters;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Mvc.ProfilesIntegrity;

[EventSource(Name = SOURCE_NAME)]
public sealed class IgnoreProfileMigrationsGuardEventsSource
    : ExecutionTimeObserverEventsSource<Id<User>> {
    public const string SOURCE_NAME = "ping-ignore-profile-migration-guard";

    public static readonly IgnoreProfileMigrationsGuardEventsSource Instance = new();
}
