/*
 * Declares one parameterless ClearLock call, told apart only by the TEntity type parameter.
 */
namespace TaskManager.Infrastructure.Fulltext.Indexation;

public interface IClearIndexWritersLocks<TEntity>
{
    void ClearLock();
}
