/*
 * Contract for opening the task manager with the given component id.
 */
namespace TaskManager.Application;

public interface IOpenTaskManagerService
{
    Task Open(Guid componentUId);
}
