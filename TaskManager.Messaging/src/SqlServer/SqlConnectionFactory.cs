/*
 * Creates an unopened SqlConnection from the stored string; each call returns a new instance that
 * the caller disposes.
 */
namespace TaskManager.Messaging.SqlServer;

using Microsoft.Data.SqlClient;

internal class SqlConnectionFactory : ISqlConnectionFactory
{
    private readonly string _connectionString;

    public SqlConnectionFactory(string connectionString)
    {
        _connectionString = connectionString;
    }

    public SqlConnection Create() => new(_connectionString);
}
