/*
 * Contract for resetting the task manager repository and the task repository separately, each call
 * reporting success on a channel.
 */
using EditorModule.MessageSystem;

namespace TaskManager.Application;

public interface IResetAllService
{
    Task ResetTaskManagerRepository(IMessageChannel<SuccessfulResult> returnChannel);
    
    Task ResetTaskRepository(IMessageChannel<SuccessfulResult> returnChannel);
}
