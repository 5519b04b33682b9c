using System.Threading.Tasks;

namespace TaskManager.Common.ReadModel
{
    public interface IReadModel
    {
        /// <summary>
        /// Synchronous queries use this overload; IAsyncQuery queries use the Task overload.
        /// </summary>
        T Query<T>(IQuery<T> query);

        Task<T> Query<T>(IAsyncQuery<T> query);
    }
}
