/*
 * Adds middleware that runs the rest of the request pipeline inside an Autofac lifetime scope
 * tagged with the caller's user profile. The middleware resolves the profile and picks the request
 * scope, or the root, as parent. It then points HttpContext.RequestServices at the new scope for
 * downstream components and restores a provider over the parent afterwards. An event source times
 * the profile lookup.
 */
using System.Diagnostics.Tracing;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using TaskManager.Application;
using TaskManager.Common.Performance.EventCounters;
using TaskManager.Identity;
using TaskManager.Infrastructure.DI;

namespace TaskManager.Client.Api.Infrastructure
{
    public static class UserProfileAppBuilderExtensions
    {
        public static IApplicationBuilder UseUserProfileScope(this IApplicationBuilder app) => app.UseMiddleware<UserProfileScopeMiddleware>();
    }

    internal sealed class UserProfileScopeMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly ILifetimeScope _rootScope;
        private readonly IUserProfilesService _userProfiles;

        public UserProfileScopeMiddleware(RequestDelegate next, ILifetimeScope rootScope, IUserProfilesService userProfiles)
        {
            _next = next;
            _rootScope = rootScope;
            _userProfiles = userProfiles;
        }

        public async Task Invoke(HttpContext context)
        {
            ILifetimeScope parentScope = _rootScope;
            UserProfile userProfile;

            // Only the profile lookup and the choice of parent scope are timed, not the downstream
            // pipeline.
            using(UserProfileScopeEventsSource.Instance.MeasureExecutionTime())
            {
                var user = context.User;
                // Anonymous requests fall back to the shared NullUserProfile instance, so a
                // profile scope is built for every request.
                if(user.Identity?.IsAuthenticated == true)
                    userProfile = await _userProfiles.GetUncheckedByUserIdAsync(user.Identity.GetUserId());
                else
                    userProfile = NullUserProfile.Instance;

                // fallback to root scope
                if(context.RequestServices.GetService(typeof(ILifetimeScope)) is ILifetimeScope requestScope)
                    parentScope = requestScope;
            }

            // await using disposes this scope when the method returns, which happens after the
            // finally block has pointed RequestServices back at the parent.
            await using var userProfileScope = parentScope.BeginUserLifetimeScope("ping:user-profile-scope", userProfile);

            context.RequestServices = new AutofacServiceProvider(userProfileScope);
            try
            {
                await _next.Invoke(context);
            }
            finally
            {
                // This runs even when downstream throws, so code after this middleware does not
                // resolve services from the scope that is about to be disposed.
                context.RequestServices = new AutofacServiceProvider(parentScope);
            }
        }
    }

    [EventSource(Name = SourceName)]
    public sealed class UserProfileScopeEventsSource : ExecutionTimeObserverEventsSource
    {
        /// <summary>
        /// SourceName also serves as the EventSource name that listeners subscribe to.
        /// </summary>
        public const string SourceName = "ping-user-profile-scope";

        public UserProfileScopeEventsSource() { }
        public static readonly UserProfileScopeEventsSource Instance = new();
    }
}
