/*
 * Contract for renaming a task by component id, with the rename result sent on the given channel.
 */
using EditorModule.Messages.CommandResults;
using EditorModule.MessageSystem;

namespace TaskManager.Application;

public interface IRenameTaskService
{
    Task RenameBy(Guid componentUId, string newName, IMessageChannel<RenameComponentResult> returnChannel);
}
