/*
 * Adds SimulatedLatencyMiddleware to the pipeline and passes min, max and the optional filter to
 * its constructor; with no filter every request is delayed.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace TaskManager.Infrastructure.Networking.SimulatedLatency;

public static class SimulatedLatencyExtensions
{
    public static IApplicationBuilder UseSimulatedLatency(this IApplicationBuilder app,
        TimeSpan min,
        TimeSpan max,
        Func<HttpContext, bool>? filter = null)
    {
        return app.UseMiddleware<SimulatedLatencyMiddleware>(min, max, filter);
    }
}
