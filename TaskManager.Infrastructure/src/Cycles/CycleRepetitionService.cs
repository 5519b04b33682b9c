/*
 * Hosts the cyclic-issues repetition worker as an IHostedService, starting it when the host starts
 * and stopping it when the host stops. Both methods call the worker synchronously, ignore the
 * cancellation token and return an already completed task.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.Cycles
{
    public class CycleRepetitionService : IHostedService
    {
        private readonly ILogger<CycleRepetitionService> _logger;
        private readonly CyclicIssuesRepetitionWorker _worker;

        public CycleRepetitionService(ILogger<CycleRepetitionService> logger,
                                     CyclicIssuesRepetitionWorker worker)
        {
            _logger = logger;
            _worker = worker;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogTrace("Starting cyclic issues repetition service");
            _worker.Start();
            _logger.LogInformation("Cyclic issues repetition service started");

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogTrace("Stopping cyclic issues repetition service");
            // Worker Stop can block for up to 30 seconds while it waits for the worker thread to
            // end, so host shutdown waits here too.
            _worker.Stop();
            _logger.LogInformation("Cyclic issues repetition service stopped");

            return Task.CompletedTask;
        }
    }
}
