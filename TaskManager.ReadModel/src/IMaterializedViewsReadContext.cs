namespace TaskManager.ReadModel;

/// <summary>
/// Gives queryable access to stored views; dispose it after querying.
/// </summary>
public interface IMaterializedViewsReadContext : IDisposable
{
    IQueryable<TEntity> View<TEntity>() where TEntity : class;

    /// <summary>
    /// The same views as <see cref="View{TEntity}"/>, under the name the workgroup queries use.
    /// </summary>
    IQueryable<TEntity> Set<TEntity>() where TEntity : class => View<TEntity>();

    /// <summary>
    /// The user whose views this context reads; a context that is not bound to a user has none.
    /// </summary>
    string OwnerUserId => throw new NotSupportedException("This context is not bound to a user.");

    /// <summary>
    /// The views this context reads, as the project queryables take them.
    /// </summary>
    IMaterializedViewsReadContext Queryable => this;
}
