/*
 * Supplies new SQL Server connections, which the queue opens and disposes.
 */
namespace TaskManager.Messaging.SqlServer;

using Microsoft.Data.SqlClient;

internal interface ISqlConnectionFactory
{
    SqlConnection Create();
}
