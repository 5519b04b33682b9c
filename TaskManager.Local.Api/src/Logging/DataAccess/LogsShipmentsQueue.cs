/*
 * Keeps pending log shipments in the logs_shipment table through Dapper, so the table works as a
 * persistent queue. Enqueue inserts a row with zero attempts. Next hands out the lowest-id row
 * that was never peeked, or was last peeked more than five minutes ago, and stamps it. Remove
 * deletes the row, and this code removes a row in no other way.
 */
using Dapper;
using TaskManager.Common;
using TaskManager.Local.Api.Infrastructure.Synchronization;
using TaskManager.Local.Api.Logging.Data;
using TaskManager.Local.Api.Logging.Services;

namespace TaskManager.Local.Api.Logging.DataAccess;

internal class LogsShipmentsQueue : IEnqueueLogsShipment, ILogsShipmentsQueue
{
    private readonly ICreateProfilesDbConnection _dbConnectionFactory;

    public LogsShipmentsQueue(ICreateProfilesDbConnection dbConnectionFactory)
    {
        _dbConnectionFactory = dbConnectionFactory;
    }
    
    public void Enqueue(LogsShipment logsShipment)
    {
        using var connection = _dbConnectionFactory.Create();
        var sql = @"
              INSERT INTO logs_shipment(Id, UserId, PackagePath, AttemptsCount)
              VALUES (@id, @userId, @packagePath, 0)";
        
        connection.Execute(sql, new
        {
            id = logsShipment.Id,
            userId = logsShipment.UserId,
            packagePath = logsShipment.PackagePath
        });
    }

    public LogsShipment Next()
    {
        using var connection = _dbConnectionFactory.Create();
        // BeginTransaction needs an open connection, unlike the plain Dapper calls in Enqueue and
        // Remove, which open the connection themselves.
        connection.Open();
        using var transaction = connection.BeginTransaction();
        
        var sql = @"
              SELECT s.Id, s.UserId, s.PackagePath
              FROM logs_shipment s
              WHERE s.LastPeekAt IS NULL
                 OR (s.LastPeekAt < @retryDate)
              ORDER BY s.Id ASC
              LIMIT 1";
        var shipment = connection.QueryFirstOrDefault<LogsShipment>(
            sql,
            new { retryDate = ApplicationTime.UtcNow - TimeSpan.FromMinutes(5) },
            transaction);
        
        if (shipment != null)
        {
            // The stamp is written in the same transaction, which keeps the row out of the next
            // five minutes of calls. A caller looping on Next therefore runs out of rows.
            sql = @"
              UPDATE logs_shipment 
              SET AttemptsCount = AttemptsCount + 1,
                  LastPeekAt = @peekDate
              WHERE Id = @id";
            connection.Execute(sql, new
            {
                id = shipment.Id,
                peekDate = ApplicationTime.UtcNow
            }, transaction);
        }
        
        transaction.Commit();
        return shipment;
    }
    
    public void Remove(LogsShipment logsShipment)
    {
        using var connection = _dbConnectionFactory.Create();
        connection.Execute("DELETE FROM logs_shipment WHERE Id = @id", new
        {
            id = logsShipment.Id
        });
    }
}
