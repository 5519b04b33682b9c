using System.Data;

namespace TaskManager.Common.DataAccess;

/// <summary>
/// Gives a new, unopened connection that the caller owns and disposes.
/// </summary>
public interface IDbConnectionFactory
{
    IDbConnection Create();
}
