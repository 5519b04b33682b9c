/*
 * Opens a logging scope tagged with a caller-supplied correlation id.
 */
using Microsoft.Extensions.Logging;
using System;

namespace TaskManager.Extensions.Logging;

public static class CorrelationScopeExtensions
{
    public static IDisposable BeginCorrelationScope(this ILogger logger, string correlationId)
    {
        // Throws on a null or empty id, so no scope is ever opened without one.
        ArgumentException.ThrowIfNullOrEmpty(correlationId);
        return logger.BeginScope(new CorrelationLogger<string>(correlationId));
    }
}
