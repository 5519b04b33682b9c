/*
 * Counterpart to ICreateDocumentWriters, keyed by the same TEntity parameter, with one
 * DestroyWriters call.
 */
namespace TaskManager.Infrastructure.Fulltext.Indexation;

public interface IDestroyDocumentWriters<TEntity>
{
    void DestroyWriters();
}
