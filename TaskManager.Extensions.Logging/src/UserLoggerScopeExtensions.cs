/*
 * Opens a logging scope whose state is a dictionary holding a user id and an instance id.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace TaskManager.Extensions.Logging;

public static class UserLoggerScopeExtensions
{
    public static IDisposable? BeginUserScope(this ILogger logger, string? userId, string? userInstanceId)
    {
        // Null arguments become placeholders, so both keys are always present; for example, a null
        // userId is logged as "<unknown>".
        return logger.BeginScope(new Dictionary<string, object?>
        {
            ["userId"] = userId ?? "<unknown>",
            ["instanceId"] = userInstanceId ?? "-",
        });
    }
}
