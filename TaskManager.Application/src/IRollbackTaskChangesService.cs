/*
 * Contract for rolling back changes to the task with the given component id.
 */
namespace TaskManager.Application;

public interface IRollbackTaskChangesService
{
    Task RollbackBy(Guid componentUId);
}
