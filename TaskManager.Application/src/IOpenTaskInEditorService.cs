/*
 * Contract for opening the task with the given component id in the editor.
 */
namespace TaskManager.Application;

public interface IOpenTaskInEditorService
{
    Task OpenByComponentUId(Guid componentUId);
}
