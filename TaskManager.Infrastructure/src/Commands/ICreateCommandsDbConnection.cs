/*
 * A factory that returns a System.Data.IDbConnection for command data access.
 */
namespace TaskManager.Infrastructure.Commands;

public interface ICreateCommandsDbConnection
{
    System.Data.IDbConnection Create();
}
