/*
 * Exposes its SQL text through IProvideSqlText and is executed on a connection and transaction
 * that the caller supplies.
 */
using System.Data;
using TaskManager.Infrastructure.Sql;

namespace TaskManager.Infrastructure.Synchronization.Views;

public interface IConsentedViewStateRestorationQuery : IProvideSqlText
{
    void Execute(IDbConnection db, IDbTransaction transaction);
}
