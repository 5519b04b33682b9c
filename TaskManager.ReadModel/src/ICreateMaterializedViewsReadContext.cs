/*
 * Factory for new read contexts. Each returned context is IDisposable, so callers should dispose
 * it.
 */
namespace TaskManager.ReadModel;

public interface ICreateMaterializedViewsReadContext
{
    IMaterializedViewsReadContext Create();
}
