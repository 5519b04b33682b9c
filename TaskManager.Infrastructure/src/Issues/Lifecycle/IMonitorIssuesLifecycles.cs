/*
 * Declares a synchronous lifecycle monitoring pass with cancellation and a last UTC check time
 * that may be null.
 */
using System;
using System.Threading;

namespace TaskManager.Infrastructure.Issues.Lifecycle;

public interface IMonitorIssuesLifecycles
{
    void Monitor(CancellationToken cancellationToken, DateTime? lastCheckUtc);
}
