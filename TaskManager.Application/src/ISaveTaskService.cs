/*
 * Contract for saving the task of a component, with success reported on a channel.
 */
using EditorModule.MessageSystem;

namespace TaskManager.Application;

public interface ISaveTaskService
{
    Task Save(Guid componentUId, IMessageChannel<SuccessfulResult> returnChannel);
}
