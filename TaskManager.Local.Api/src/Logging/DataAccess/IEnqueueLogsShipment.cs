/*
 * Write-side contract that adds a logs shipment to the queue.
 */
using TaskManager.Local.Api.Logging.Data;

namespace TaskManager.Local.Api.Logging.DataAccess;

public interface IEnqueueLogsShipment
{
    void Enqueue(LogsShipment logsShipment);
}
