/*
 * Factory method returning an IDbConnection for user-destruction work.
 */
using System.Data;

namespace TaskManager.Infrastructure.Profiles.Disposal;

public interface ICreateUsersDestructionDbConnection
{
    IDbConnection Create();
}
