/*
 * Read side of the shipments queue: Next returns a shipment or null, and Remove drops a given
 * shipment.
 */
using TaskManager.Local.Api.Logging.Data;

namespace TaskManager.Local.Api.Logging.DataAccess;

interface ILogsShipmentsQueue
{
    LogsShipment? Next();
    
    void Remove(LogsShipment logsShipment);
}
