/*
 * Runs the outdated-issues monitor every 30 seconds, after an immediate first pass, inside a
 * traced activity. It hands the monitor the start time of the last successful pass, which is null
 * on the first pass.
 */
using System;
using System.Threading;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TaskManager.Extensions.Diagnostics.Tracing;

namespace TaskManager.Infrastructure.Issues;

public class OutdatedIssuesMonitorWorker : BaseIssuesMonitorWorker
{
	private readonly IMonitorOutdatedIssues _outdatedIssuesMonitor;

	public OutdatedIssuesMonitorWorker(ILoggerFactory loggerFactory, IMonitorOutdatedIssues outdatedIssuesMonitor) 
		: base(loggerFactory.CreateLogger(typeof(OutdatedIssuesMonitorWorker).Name), TimeSpan.FromSeconds(30))
	{
		_outdatedIssuesMonitor = outdatedIssuesMonitor;
	}

	protected override void PerformCycle(CancellationToken cancellationToken)
	{
		using ActivityScope scope = ActivityScope.Start("outdated-issues-monitor");

		_outdatedIssuesMonitor.Monitor(cancellationToken, LastCycleUtcDate);
	}
}
