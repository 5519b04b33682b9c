/*
 * Runs a prepared query on the given connection inside the caller's transaction.
 */
using System.Data;

namespace TaskManager.EventSourcing.Commands
{
    public interface IMarkCommandsAsRemovedQuery
    {
        void Execute(IDbConnection db, IDbTransaction transaction);
    }
}
