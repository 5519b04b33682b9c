/*
 * Message carrying a new task name, which is null when the constructor gets no argument.
 */
namespace TaskManager.Application.Messages.TaskPresenter
{
    public sealed class UpdateTitle
    {
        public UpdateTitle(string newTitle = null) =>
            TaskName = newTitle;

        public string TaskName { get; }
    }
}
