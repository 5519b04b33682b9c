/*
 * Adds HttpRequestScopeMiddleware to the pipeline, so only components after it run inside the
 * tagged per-request scope.
 */
using Microsoft.AspNetCore.Builder;

namespace TaskManager.Infrastructure.Mvc;

public static class HttpRequestScopeAppBuilderExtensions {
    public static IApplicationBuilder UseHttpRequestScope(this IApplicationBuilder app)
        => app.UseMiddleware<HttpRequestScopeMiddleware>();
}
