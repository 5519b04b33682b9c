/*
 * Declares a save of materialized view changes described by a MaterializedViewsChangeDescriptor.
 */
namespace TaskManager.Infrastructure.Views;

public interface IMaterializedViewsUnitOfWork
{
    void SaveChanges(MaterializedViewsChangeDescriptor changeDescriptor);
}
