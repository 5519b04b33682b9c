/*
 * Declares a synchronous monitoring pass for delayed issues that can be stopped through the given
 * cancellation token.
 */
using System.Threading;

namespace TaskManager.Infrastructure.Issues;

public interface IMonitorDelayedIssues
{
    void Monitor(CancellationToken cancellationToken);
}
