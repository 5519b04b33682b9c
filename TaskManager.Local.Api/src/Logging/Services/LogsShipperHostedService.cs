/*
 * Runs the logs sender as a background job. It gives the base IntervalJobHostedService a
 * five-second interval and hands each run, with the token it receives, to SendPendingPackages.
 */
using TaskManager.Extensions.Hosting;

namespace TaskManager.Local.Api.Logging.Services;

internal class LogsShipperHostedService : IntervalJobHostedService
{
    private readonly ISendLogsPackages _packagesSender;

    public LogsShipperHostedService(
        ILoggerFactory loggerFactory,
        ISendLogsPackages packagesSender)
        : base(loggerFactory.CreateLogger("Logs.Shipper"), TimeSpan.FromSeconds(5.0))
    {
        _packagesSender = packagesSender;
    }

    protected override void ExecuteJob(CancellationToken cancellationToken)
    {
        _packagesSender.SendPendingPackages(cancellationToken);
    }
}
