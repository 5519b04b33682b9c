using System.Transactions;

namespace TaskManager.Common.ReadModel
{
    public interface IProvideNonBlockingTransactionScope
    {
        /// <summary>
        /// TransactionScope is disposable. The caller owns the returned scope and must dispose it.
        /// </summary>
        TransactionScope GetTransactionScope();
    }
}
