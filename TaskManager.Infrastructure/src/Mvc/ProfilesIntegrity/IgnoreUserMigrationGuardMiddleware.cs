/*
 * Marks requests whose path is on a configured ignore list by setting an IIgnoreUserMigrationGuard
 * feature on the context, which later components can look up. The path check runs inside a
 * MeasureExecutionTime scope, so only the check is timed, not the rest of the pipeline.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace TaskManager.Infrastructure.Mvc.ProfilesIntegrity;

internal class IgnoreUserMigrationGuardMiddleware {
    private readonly RequestDelegate _next;
    private readonly IEnumerable<string> _ignoredPaths;

    public IgnoreUserMigrationGuardMiddleware(RequestDelegate next, IEnumerable<string> ignoredPaths) {
        _next = next;
        _ignoredPaths = ignoredPaths;
    }

    public async Task Invoke(HttpContext context, IWebHostEnvironment env) {
        using (IgnoreProfileMigrationsGuardEventsSource.Instance.MeasureExecutionTime()) {
            // This is a whole-path match that ignores case and excludes the query string, so
            // "/health" matches "/HEALTH" but not "/health/ready".
            if (_ignoredPaths.Any(ignoredPath => ignoredPath.Equals(context.Request.Path,
                    StringComparison.OrdinalIgnoreCase))) {
                var guard = new IgnoreUserMigrationGuard();
                context.Features.Set<IIgnoreUserMigrationGuard>(guard);
            }
        }

        await _next(context);
    }

    /// <summary>
    /// An empty marker: its presence as a feature is the only signal it carries.
    /// </summary>
    private class IgnoreUserMigrationGuard : IIgnoreUserMigrationGuard;
}
