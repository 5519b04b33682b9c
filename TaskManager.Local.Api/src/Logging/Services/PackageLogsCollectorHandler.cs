/*
 * Handles a logs collection for a user by building the package into a shipment and putting it in
 * the persistent queue. The upload happens later, when the sender next drains the queue.
 */
using TaskManager.Application;
using TaskManager.Application.LogsPackages;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Local.Api.Logging.Data;
using TaskManager.Local.Api.Logging.DataAccess;

namespace TaskManager.Local.Api.Logging.Services;

internal sealed class PackageLogsCollectorHandler : IHandleLogsCollection
{
    private readonly ICreateLogsShipment _logsShipmentFactory;
    private readonly IEnqueueLogsShipment _enqueueLogsShipment;

    public PackageLogsCollectorHandler(
        ICreateLogsShipment logsShipmentFactory,
        IEnqueueLogsShipment enqueueLogsShipment)
    {
        _logsShipmentFactory = logsShipmentFactory;
        _enqueueLogsShipment = enqueueLogsShipment;
    }

    public void Execute(long packageId, string packageName, Id<User> userId)
    {
        // Create builds the package file synchronously, so the file exists before the row pointing
        // at it is inserted.
        var shipment = _logsShipmentFactory.Create(packageId, packageName, userId);
        _enqueueLogsShipment.Enqueue(shipment);
    }
}
