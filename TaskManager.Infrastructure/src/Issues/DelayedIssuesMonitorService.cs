/*
 * Ties the delayed-issues worker to the host's lifetime. StartAsync and StopAsync call the
 * worker's synchronous Start and Stop and return completed tasks, so stopping blocks the caller
 * for as long as the worker's Stop takes, up to its join timeout. The host's cancellation tokens
 * are not passed on.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Issues;

public class DelayedIssuesMonitorService : IHostedService
{
	private readonly ILogger<DelayedIssuesMonitorService> _logger;
	private readonly DelayedIssuesMonitorWorker _worker;

	public DelayedIssuesMonitorService(ILogger<DelayedIssuesMonitorService> logger, DelayedIssuesMonitorWorker worker)
	{
		_logger = logger;
		_worker = worker;
	}

	public Task StartAsync(CancellationToken cancellationToken)
	{
		_logger.LogTrace("Starting delayed issues monitor service");

		_worker.Start();

		_logger.LogInformation("Delayed issues monitor service started");

		return Task.CompletedTask;
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		_logger.LogTrace("Stopping delayed issues monitor service");

		_worker.Stop();

		_logger.LogInformation("Delayed issues monitor service stopped");

		return Task.CompletedTask;
	}
}
