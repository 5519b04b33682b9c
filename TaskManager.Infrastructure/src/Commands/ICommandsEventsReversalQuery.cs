/*
 * Supplies SQL text and runs it on the caller's connection and transaction. It returns identity
 * entities grouped by their Type.
 */
using TaskManager.Infrastructure.Sql;

namespace TaskManager.Infrastructure.Commands;

public interface ICommandsEventsReversalQuery : IProvideSqlText
{
    IDictionary<Type, ICollection<TaskManager.Common.IIdentityEntity>> Execute(
        System.Data.IDbConnection db, System.Data.IDbTransaction transaction);
}
