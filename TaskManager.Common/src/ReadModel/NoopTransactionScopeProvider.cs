/*
 * Provides no transaction scope: GetTransactionScope always returns null.
 */
using System.Transactions;

namespace TaskManager.Common.ReadModel
{
    public class NoopTransactionScopeProvider : IProvideNonBlockingTransactionScope
    {
        public TransactionScope GetTransactionScope()
        {
            return null;
        }
    }
}
