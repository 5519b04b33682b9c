using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using TaskManager.Extensions.Logging;

namespace TaskManager.Extensions.Mvc.Logging;

/// <summary>
/// Opens a correlation logging scope around each request, keyed by the caller's X-Correlation-ID
/// header or, without one, by the request's trace identifier.
/// </summary>
public static class CorrelationScopeLoggingExtensions
{
    public const string CorrelationIdHeader = "X-Correlation-ID";

    public static IApplicationBuilder UseCorrelationScopeLogging(this IApplicationBuilder app)
    {
        var logger = app.ApplicationServices.GetRequiredService<ILoggerFactory>().CreateLogger("Correlation");

        return app.Use(async (context, next) =>
        {
            string correlationId = context.Request.Headers[CorrelationIdHeader];
            if (string.IsNullOrEmpty(correlationId))
            {
                correlationId = context.TraceIdentifier;
            }

            using (logger.BeginCorrelationScope(correlationId))
            {
                await next();
            }
        });
    }
}
