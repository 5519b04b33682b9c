/*
 * Adds middleware that sets Cache-control to no-store on any response whose status is 410, so
 * clients and proxies do not keep a Gone result.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace TaskManager.Extensions.Http
{
    public static class NoCacheGoneResponseExtension
    {
        public static void PreventCachingGoneResponse(this IApplicationBuilder app)
        {
            app.Use((RequestDelegate next) =>
            {
                return async delegate(HttpContext context)
                {
                    // The OnStarting callback runs just before headers are sent, after later
                    // middleware has set the status. A check made before calling next could not
                    // see that status.
                    context.Response.OnStarting(delegate
                    {
                        if (context.Response.StatusCode == 410)
                        {
                            context.Response.Headers["Cache-control"] = new StringValues("no-store");
                        }
                        return Task.CompletedTask;
                    });
                    await next(context);
                };
            });
        }
    }
}
