/*
 * Contract for removing a task by component id, with success reported on a channel.
 */
using EditorModule.MessageSystem;

namespace TaskManager.Application;

public interface IRemoveTaskService
{
    Task RemoveBy(Guid componentUId, IMessageChannel<SuccessfulResult> resultChannel);
}
