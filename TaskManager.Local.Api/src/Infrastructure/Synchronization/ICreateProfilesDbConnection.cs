/*
 * Factory contract that returns a database connection for the profiles store.
 */
using System.Data;

namespace TaskManager.Local.Api.Infrastructure.Synchronization;

public interface ICreateProfilesDbConnection
{
    IDbConnection Create();
}
