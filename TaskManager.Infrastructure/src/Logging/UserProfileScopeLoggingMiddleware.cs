/*
 * Wraps each HTTP request in a logging scope that carries the current user's id and instance id,
 * so log entries written further down the pipeline can include them. The profile is fetched from
 * the request's service provider, and the scope is opened inside a timing block reported through
 * an event source. The scope stays open until the rest of the pipeline has finished. When no
 * profile is registered, the scope is opened with null values.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Extensions.Logging;
using System.Diagnostics.Tracing;
using TaskManager.Common.Performance.EventCounters;

namespace TaskManager.Infrastructure.Logging
{
    public class UserProfileScopeLoggingMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly ILogger _logger;

        public UserProfileScopeLoggingMiddleware(RequestDelegate next, ILoggerFactory loggerFactory)
        {
            _next = next;
            _logger = loggerFactory.CreateLogger("UserProfileScopeLoggingMiddleware");
        }

        public async Task Invoke(HttpContext context)
        {
            IDisposable userScope;
            // Only the profile lookup and the scope creation are timed here, not the downstream
            // request.
            using (ProfileLoggingScopeEventsSource.Instance.MeasureExecutionTime())
            {
                var userProfile = (UserProfile)context.RequestServices.GetService(typeof(UserProfile));
                userScope = _logger.BeginUserScope(userProfile != null ? (string)userProfile.UserId : null, userProfile?.InstanceId);
            }

            // The scope is disposed only after the awaited pipeline completes, so entries logged
            // by later middleware and controllers still fall inside it.
            using (userScope)
            {
                await _next(context);
            }
        }
    }

    [EventSource(Name = "ping-profile-logging-scope")]
    public sealed class ProfileLoggingScopeEventsSource : ExecutionTimeObserverEventsSource
    {
        public const string SOURCE_NAME = "ping-profile-logging-scope";

        public static readonly ProfileLoggingScopeEventsSource Instance = new ProfileLoggingScopeEventsSource();
    }
}
