/*
 * Middleware that waits a random time between the configured bounds before passing a request on;
 * when a filter is given, requests it rejects go straight to the next delegate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace TaskManager.Infrastructure.Networking.SimulatedLatency;

public class SimulatedLatencyMiddleware
{
    private readonly RequestDelegate _next;
    private readonly Func<HttpContext, bool>? _filter;
    private readonly int _minDelayInMs;
    private readonly int _maxDelayInMs;
    /// <summary>
    /// One Random per thread, because a single Random instance is not safe to share across
    /// concurrent requests.
    /// </summary>
    private readonly ThreadLocal<Random> _random;
    private readonly bool _hasFilter;

    public SimulatedLatencyMiddleware(RequestDelegate next, TimeSpan min, TimeSpan max, Func<HttpContext, bool>? filter = null)
    {
        _next = next;
        _filter = filter;
        _hasFilter = _filter != null;
        _minDelayInMs = (int) min.TotalMilliseconds;
        _maxDelayInMs = (int) max.TotalMilliseconds;
        _random = new ThreadLocal<Random>(() => new Random());
    }

    public async Task Invoke(HttpContext context)
    {
        if (_hasFilter && !_filter!.Invoke(context))
        {
            await _next(context);
            return;
        }

        // Next excludes its upper bound, so min 100 ms and max 300 ms give delays from 100 to 299
        // ms.
        await Task.Delay(_random.Value!.Next(_minDelayInMs, _maxDelayInMs));
        await _next(context);
    }
}
