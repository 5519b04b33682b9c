/*
 * Drains the logs shipment queue, uploading each package file and then clearing it both locally
 * and remotely. SendPendingPackages pulls shipments until none is eligible. For each one,
 * SendLogsPackage streams the file through the packages client and deletes it. The remote side is
 * then told the package was sent, and the row is removed. A shipment whose upload fails stays
 * queued. Because Next stamped it, it is offered again only after the five-minute retry window.
 * Errors are logged per shipment and do not end the loop.
 */
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Local.Api.Logging.Data;
using TaskManager.Local.Api.Logging.DataAccess;
using TaskManager.LogsCollector.Transport;

namespace TaskManager.Local.Api.Logging.Services;

internal class LogsPackagesSender : ISendLogsPackages
{
    private readonly ILogsShipmentsQueue _shipmentsQueue;
    private readonly ILogsPackagesClient _packagesClient;
    private readonly LogsPackagesRequests _logsPackagesRequests;
    private readonly ILogger _logger;

    public LogsPackagesSender(
        ILoggerFactory loggerFactory,
        ILogsShipmentsQueue shipmentsQueue,
        ILogsPackagesClient packagesClient,
        LogsPackagesRequests logsPackagesRequests)
    {
        _shipmentsQueue = shipmentsQueue;
        _packagesClient = packagesClient;
        _logsPackagesRequests = logsPackagesRequests;
        _logger = loggerFactory.CreateLogger("Logs.Sender");
    }

    public void SendPendingPackages(CancellationToken cancellationToken)
    {
        // The loop ends because Next skips any row it stamped in the last five minutes, so every
        // eligible row comes up once and the queue then looks empty.
        while (true)
        {
            var shipment = _shipmentsQueue.Next();
            if (shipment == null)
            {
                break;
            }
            
            // Cancellation is checked after Next, so a shipment taken just before cancellation is
            // already stamped and must wait out the retry window.
            if (cancellationToken.IsCancellationRequested) return;

            using var activityScope = ActivityScope.Start("logs-shipment");
            
            try
            {
                Log.SendingPackage(_logger, shipment);
                if (SendLogsPackage(shipment, cancellationToken))
                {
                    Log.PackageSent(_logger, shipment);
                    // Remove runs only if this call completes without throwing. Otherwise the row
                    // stays, and a later attempt finds the file already deleted. PackageNotExists
                    // treats that as success, so this call is repeated.
                    _logsPackagesRequests.SetPackageSent(shipment.UserId, shipment.PackageName).Wait(cancellationToken);
                    _shipmentsQueue.Remove(shipment);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorProcessingShipment(_logger, shipment, ex);
            }
        }
    }

    /// <summary>
    /// Returns true when the shipment is finished, meaning it was uploaded or its file is gone.
    /// Returns false when it should be retried.
    /// </summary>
    private bool SendLogsPackage(LogsShipment shipment, CancellationToken cancellationToken)
    {
        FileStream GetPackageStream() =>
            File.Open(shipment.PackagePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        try
        {
            if (!File.Exists(shipment.PackagePath))
            {
                // A missing file counts as finished, so the shipment is reported sent and removed
                // instead of retried.
                return PackageNotExists(shipment);
            }

            using (Stream packageStream = GetPackageStream())
            {
                var packageName = Path.GetFileNameWithoutExtension(shipment.PackagePath);
                // Waiting with the token throws OperationCanceledException on cancellation, and
                // the outer catch turns that into a failed attempt.
                _packagesClient.SendAsync(packageName, packageStream, cancellationToken).Wait(cancellationToken);
            }

            try
            {
                // A failed delete is logged but the shipment still counts as sent, leaving the
                // file on disk.
                File.Delete(shipment.PackagePath);
            }
            catch (Exception ex)
            {
                Log.ErrorRemovingPackage(_logger, shipment.PackagePath, ex);
            }

            return PackageSent();
        }
        catch (Exception ex)
        {
            return PackageShipmentFailed(shipment, ex);
        }
    }

    private bool PackageShipmentFailed(LogsShipment shipment, Exception exception)
    {
        Log.SendingPackageFailed(_logger, shipment, exception);
        return false;
    }

    private bool PackageSent() => true;

    private bool PackageNotExists(LogsShipment shipment)
    {
        Log.PackageNotExists(_logger, shipment);
        return true;
    }
    
    /// <summary>
    /// Holds cached LoggerMessage delegates, one per event, so log calls reuse a parsed template.
    /// </summary>
    private static class Log
    {
        private static readonly Action<ILogger,string,Exception> _sendingPackageMessage =
            LoggerMessage.Define<string>(LogLevel.Trace, new EventId(0, "SendingPackage"), 
                "Sending package {packageName}");
        
        private static readonly Action<ILogger,string,Exception> _packageSentMessage =
            LoggerMessage.Define<string>(LogLevel.Trace, new EventId(0, "Package sent"), 
                "Package {packageName} sent");

        private static readonly Action<ILogger, long,Exception> _errorProcessingShipmentMessage =
            LoggerMessage.Define<long>(LogLevel.Error, new EventId(0, "ProcessingShipmentFailed"),
                "Error while processing shipment {shipmentId}");
        
        private static readonly Action<ILogger,string,Exception> _packageNotExistsMessage =
            LoggerMessage.Define<string>(LogLevel.Warning, new EventId(0, "PackageNotExists"), 
                "Package {packageName} file doesn't sxist");

        private static readonly Action<ILogger,string,Exception> _sendingPackageFailedMessage =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "SendingPackageFailed"), 
                "An error occured while sending package {packageName}");

        private static readonly Action<ILogger,string,Exception> _removingPackageFailedMessage =
            LoggerMessage.Define<string>(LogLevel.Error, new EventId(0, "RemovingPackageFailed"), 
                "An error occured while removing package file {packageName}");
        
        public static void SendingPackage(ILogger logger, LogsShipment shipment) =>
            _sendingPackageMessage(logger, shipment.PackageName, default);

        public static void PackageSent(ILogger logger, LogsShipment shipment) =>
            _packageSentMessage(logger, shipment.PackageName, default);
        
        public static void ErrorProcessingShipment(ILogger logger, LogsShipment shipment, Exception exception) =>
            _errorProcessingShipmentMessage(logger, shipment.Id, exception);

        public static void PackageNotExists(ILogger logger, LogsShipment shipment) =>
            _packageNotExistsMessage(logger,shipment.PackageName, default);

        public static void SendingPackageFailed(ILogger logger, LogsShipment shipment, Exception exception) =>
            _sendingPackageFailedMessage(logger, shipment.PackageName, exception);

        /// <summary>
        /// Passes the full file path into the packageName placeholder.
        /// </summary>
        public static void ErrorRemovingPackage(ILogger logger, string shipmentPackagePath, Exception exception) =>
            _removingPackageFailedMessage(logger, shipmentPackagePath, exception);
    }
}
