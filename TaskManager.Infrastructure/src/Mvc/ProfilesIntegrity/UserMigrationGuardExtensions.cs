/*
 * Registers the two user-migration middlewares in order: first the one that marks ignored paths,
 * then UserMigrationGuardMiddleware. Options are built once here from the optional configure
 * callback. The collected paths go to the first middleware's constructor, so paths cannot be added
 * after startup.
 */
using Microsoft.AspNetCore.Builder;

namespace TaskManager.Infrastructure.Mvc.ProfilesIntegrity;

public static class UserMigrationGuardExtensions {
    public static IApplicationBuilder UseUserMigrationGuardExtensions(this IApplicationBuilder app,
        Action<UserMigrationGuardOptions> configureOptions = null) {
        if (app is null) {
            throw new ArgumentNullException(nameof(app));
        }

        if (configureOptions is null) {
            configureOptions = _ => { };
        }

        var options = new UserMigrationGuardOptions();
        configureOptions(options);

        // UseMiddleware passes IgnoredPaths as an extra constructor argument. Registering this
        // middleware before the guard means the marker feature is already set when the guard runs.
        app.UseMiddleware<IgnoreUserMigrationGuardMiddleware>(options.IgnoredPaths);
        return app.UseMiddleware<UserMigrationGuardMiddleware>();
    }

    public class UserMigrationGuardOptions {
        private readonly List<string> _ignoredPaths;

        public UserMigrationGuardOptions() {
            _ignoredPaths = new List<string>();
        }

        internal IEnumerable<string> IgnoredPaths => _ignoredPaths;

        /// <summary>
        /// Returns the same options for chaining, as in o.IgnorePath("/a").IgnorePath("/b");
        /// duplicates are kept and do not change the Any check.
        /// </summary>
        public UserMigrationGuardOptions IgnorePath(string path) {
            _ignoredPaths.Add(path);
            return this;
        }
    }
}
