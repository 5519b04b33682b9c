/*
 * Contract for adding a task to a task manager, both given by component id, with success reported
 * on a channel.
 */
using EditorModule.MessageSystem;

namespace TaskManager.Application;

public interface IAddTaskToManagerService
{
    Task AddTask(Guid taskComponentUId, Guid taskManagerComponentUId, IMessageChannel<SuccessfulResult> returnChannel);
}
