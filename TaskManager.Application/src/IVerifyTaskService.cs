/*
 * Contract for verifying a task by component id, with success reported on a channel.
 */
using EditorModule.MessageSystem;

namespace TaskManager.Application;

public interface IVerifyTaskService
{
    Task Verify(Guid taskComponentUId, IMessageChannel<SuccessfulResult> returnChannel);
}
