/*
 * Holds back requests from users whose profile is not initialized yet or whose schema has not been
 * upgraded. Clients that send version headers get an immediate 503 whose JSON app_error is
 * "migrating" or "initializing", and a schema upgrade is started first when needed. Requests
 * without version headers are treated as coming from older apps. Paths under /slack pass on after
 * starting any needed upgrade. Other requests wait, reloading the profile each second, until it is
 * initialized, loses its credentials, disappears or the request is aborted. An
 * IIgnoreUserMigrationGuard request feature bypasses both the 503 and the waiting.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Extensions.Logging;
using TaskManager.Infrastructure.Mvc.ClientInfo;
using TaskManager.Common.Performance.EventCounters;

namespace TaskManager.Infrastructure.Mvc.ProfilesIntegrity
{
    internal class UserMigrationGuardMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly IUserProfilesService _userProfiles;
        private readonly IUserSchemaUpgradeService _schemaUpgradeService;
        private ILogger _log;

        public UserMigrationGuardMiddleware(RequestDelegate next, ILoggerFactory logFactory, IUserProfilesService userProfiles, 
            IUserSchemaUpgradeService schemaUpgradeService)
        {
            _next = next;
            _userProfiles = userProfiles;
            _schemaUpgradeService = schemaUpgradeService;
            _log = logFactory.CreateLogger("UserMigrationGuardMiddleware");
        }

        public async Task Invoke(HttpContext context, IWebHostEnvironment env)
        {
            var userProfile = (UserProfile)context.RequestServices.GetService(typeof(UserProfile));
            // Id<User>.Unknown stands in when there is no profile, so the observation always
            // carries a user id.
            using (UserMigrationGuardEventsSource.Instance.Observe("UserId", userProfile?.UserId ?? Id<User>.Unknown))
            {
                var ignoreUserMigrationGuard = context.Features.Get<IIgnoreUserMigrationGuard>();
                // Not empty when either version header is present; a malformed header makes
                // GetClientAppVersion throw.
                if (!context.Request.GetClientAppVersion().IsEmpty)
                {
                    if (ignoreUserMigrationGuard == null &&
                        userProfile != null &&
                        Id.IsSpecified(userProfile.UserId) &&
                        userProfile.HasCredentials &&
                        (!userProfile.IsInitialized || !userProfile.HasSchemaUpgraded))
                    {
                        if (!userProfile.HasSchemaUpgraded)
                        {
                            // Not awaited, so the 503 goes out at once while the upgrade runs on;
                            // its outcome is not observed here.
                            _ = _schemaUpgradeService.UpgradeSchemaAsync(userProfile);
                        }

                        // Discards status and headers set by earlier middleware before writing the
                        // error.
                        context.Response.Clear();
                        context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                        // Disposing the writer flushes the text into the response body before
                        // returning.
                        await using (var sw = new StreamWriter(context.Response.Body))
                        {
                            // An initialized profile with a pending schema upgrade reports
                            // "migrating"; an uninitialized one reports "initializing".
                            var state = userProfile.IsInitialized ? "migrating" : "initializing";
                            await sw.WriteAsync("{ \"app_error\": \"" + state + "\" }");
                        }
                        // Skips _next, so the request ends with this 503.
                        return;
                    }
                }
                else
                {
                    //
                    // Old app, everything has to be caught up
                    //
                    if (context.Request.Path.Value.StartsWith("/slack") &&
                        userProfile != null && Id.IsSpecified(userProfile.UserId) && userProfile.HasCredentials &&
                        (!userProfile.IsInitialized || !userProfile.HasSchemaUpgraded))
                    {
                        //
                        // Allow slack to proceed without migration
                        //
                        if (!userProfile.HasSchemaUpgraded)
                        {
                            // Slack requests go on without waiting; the upgrade is only started.
                            _ = _schemaUpgradeService.UpgradeSchemaAsync(userProfile);
                        }
                    }
                    else
                    {
                        // The request waits here until the loop below finishes.
                        await Task.Run(async () => {
                            //
                            // Wait and check if the profile has been initialized
                            //
                            if (ignoreUserMigrationGuard != null || userProfile == null || Id.IsUnspecified(userProfile.UserId))
                                return;

                            // Waits only for initialization; a pending schema upgrade alone does
                            // not hold the request.
                            while (!userProfile.IsInitialized && userProfile.HasCredentials)
                            {
                                if (context?.RequestAborted.IsCancellationRequested ?? false)
                                    return;

                                // Example: a profile initialized 3.5 seconds in is seen on the
                                // fourth reload, about 4 seconds after the request arrived.
                                await Task.Delay(TimeSpan.FromSeconds(1));
                                userProfile = _userProfiles.GetByUserId(userProfile.UserId);
                                if (userProfile == null)
                                {
                                    // The profile no longer exists, so waiting stops and the
                                    // request proceeds.
                                    break;
                                }
                            }
                        });
                    }
                }
            }
            // Reached on every path except the 503 one, including after waiting ended because of
            // an abort or a missing profile.
            await _next(context);
        }
    }
}
