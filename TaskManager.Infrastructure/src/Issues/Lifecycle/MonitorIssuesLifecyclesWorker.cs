/*
 * Repeats the issues lifecycle check as a background worker. The base worker is given a logger and
 * a 10-second interval. Each cycle first waits on the hosted-service delay, then runs the monitor
 * inside a tracing activity, passing the base class's last cycle time.
 */
using System;
using System.Threading;
using TaskManager.Extensions.Diagnostics.Tracing;
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Issues.Lifecycle
{
  public class MonitorIssuesLifecyclesWorker : BaseIssuesMonitorWorker
  {
    private readonly IMonitorIssuesLifecycles _issuesLifecyclesMonitor;
    private readonly IDelayHostedService _executionDelay;

    public MonitorIssuesLifecyclesWorker(ILoggerFactory loggerFactory,
                                         IMonitorIssuesLifecycles issuesLifecyclesMonitor,
                                         IDelayHostedService executionDelay)
        : base(loggerFactory.CreateLogger("MonitorIssuesLifecyclesWorker"), TimeSpan.FromSeconds(10))
    {
      _issuesLifecyclesMonitor = issuesLifecyclesMonitor;
      _executionDelay = executionDelay;
    }

    protected override void PerformCycle(CancellationToken cancellationToken)
    {
      // Runs before the tracing scope opens, so the delay is not included in the traced activity.
      _executionDelay.WaitForDelay(HostedServiceDelay.Timeout, cancellationToken);
      
      using var traceScope = ActivityScope.Start("issues-lifecycles-monitor");
      // The token reaches the monitor, which stops after the current dispatch once cancellation is
      // requested.
      _issuesLifecyclesMonitor.Monitor(cancellationToken, LastCycleUtcDate);
    }
  }
}
