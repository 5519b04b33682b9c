/*
 * Declares one parameterless DestroyIndex call per entity type TEntity, returning nothing.
 */
namespace TaskManager.Infrastructure.Fulltext.Indexation;

public interface IDestroyIndex<TEntity>
{
    void DestroyIndex();
}
