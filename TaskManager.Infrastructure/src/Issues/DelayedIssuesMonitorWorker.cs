/*
 * Runs the delayed-issues monitor every ten minutes, after an immediate first pass, inside a
 * traced activity named for it. Before each pass it first waits on the shared execution delay
 * service.
 */
using System;
using System.Threading;
using Autofac;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Messaging;

namespace TaskManager.Infrastructure.Issues;

public class DelayedIssuesMonitorWorker : BaseIssuesMonitorWorker
{
	private readonly IMonitorDelayedIssues _delayedIssuesMonitorService;
	private readonly IDelayHostedService _executionDelay;

	public DelayedIssuesMonitorWorker(ILoggerFactory loggerFactory, IMonitorDelayedIssues delayedIssuesMonitorService, IDelayHostedService executionDelay) 
		: base(loggerFactory.CreateLogger(typeof(DelayedIssuesMonitorWorker).Name), TimeSpan.FromMinutes(10))
	{
		_delayedIssuesMonitorService = delayedIssuesMonitorService;
		_executionDelay = executionDelay;
	}

	protected override void PerformCycle(CancellationToken cancellationToken)
	{
		// Runs before any issue work, so the monitor pass starts only after this wait returns for
		// the current token.
		_executionDelay.WaitForDelay(HostedServiceDelay.Timeout, cancellationToken);

		using ActivityScope scope = ActivityScope.Start("delayed-issues-monitor");

		_delayedIssuesMonitorService.Monitor(cancellationToken);
	}
}
