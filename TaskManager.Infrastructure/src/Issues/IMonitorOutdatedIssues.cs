/*
 * Declares a synchronous outdated-issues monitoring pass that takes a cancellation token and a
 * previous UTC check time, which may be null.
 */
using System;
using System.Threading;

namespace TaskManager.Infrastructure.Issues;

public interface IMonitorOutdatedIssues
{
    void Monitor(CancellationToken cancellationToken, DateTime? previousCheckUtc);
}
