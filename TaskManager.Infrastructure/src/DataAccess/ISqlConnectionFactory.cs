/*
 * Returns a SqlConnection from Microsoft.Data.SqlClient.
 */
using Microsoft.Data.SqlClient;

namespace TaskManager.Infrastructure.DataAccess;

public interface ISqlConnectionFactory
{
    SqlConnection Create();
}
