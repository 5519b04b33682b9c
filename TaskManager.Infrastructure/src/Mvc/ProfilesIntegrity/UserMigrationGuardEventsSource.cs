/*
 * Declares an EventSource named by SOURCE_NAME that inherits execution-time measurement over
 * Id<User> values from ExecutionTimeObserverEventsSource, shared through the static Instance.
 */
using System.Diagnostics.Tracing;
using TaskManager.Common;
using TaskManager.Common.Performance.EventCounters;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Mvc.ProfilesIntegrity;

[EventSource(Name = SOURCE_NAME)]
public sealed class UserMigrationGuardEventsSource : ExecutionTimeObserverEventsSource<Id<User>> {
    public const string SOURCE_NAME = "ping-user-migration-guard";

    public static readonly UserMigrationGuardEventsSource Instance = new();
}
