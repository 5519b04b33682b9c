namespace TaskManager.ReadModel;

/// <summary>
/// Gives queryable access to stored views; dispose it after querying.
/// </summary>
public interface IMaterializedViewsReadContext : IDisposable
{
    IQueryable<TEntity> View<TEntity>() where TEntity : class;
}
