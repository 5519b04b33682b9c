using System.Data;

namespace TaskManager.Common.DataAccess;

/// <summary>
/// Creates a new unopened connection, owned and disposed by the caller.
/// </summary>
public interface IDbConnectionFactory
{
    IDbConnection Create();
}
