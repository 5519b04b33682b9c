/*
 * Contract for creating a task from TaskData, with the creation result sent to the supplied return
 * channel.
 */
using TaskManager.Application.BoundaryObjects;

namespace TaskManager.Application;

using EditorModule.Messages.CommandResults;
using EditorModule.MessageSystem;

public interface IAddNewTaskService
{
    Task AddNew(TaskData taskData, IMessageChannel<CreateComponentResult> returnChannel);
}
