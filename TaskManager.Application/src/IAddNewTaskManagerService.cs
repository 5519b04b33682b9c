/*
 * Contract for creating a task manager for a component, with the creation result reported on the
 * given channel.
 */
using EditorModule.Messages.CommandResults;
using EditorModule.MessageSystem;

namespace TaskManager.Application;

public interface IAddNewTaskManagerService
{
    Task AddNew(Guid componentUId, IMessageChannel<CreateComponentResult> returnChannel);
}
