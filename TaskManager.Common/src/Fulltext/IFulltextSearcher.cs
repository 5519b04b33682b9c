using System.Threading.Tasks;

namespace TaskManager.Common.Fulltext
{
    /// <summary>
    /// Searches the full-text indexes of TEntity.
    /// </summary>
    public interface IFulltextSearcher<TEntity, in TQuery> where TQuery : IFulltextQuery
    {
        Task<IFulltextQueryResult<TDocumentId>> QueryAsync<TDocumentId>(TQuery fulltextQuery);
    }
}
