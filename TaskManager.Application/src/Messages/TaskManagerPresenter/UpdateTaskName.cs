/*
 * Message pairing a task Guid with the new task name; the constructor takes the name first and
 * stores both unchecked.
 */
using System;

namespace TaskManager.Application.Messages.TaskManagerPresenter
{
    public sealed class UpdateTaskName
    {
        public UpdateTaskName(string newTitle, Guid taskUId)
        {
            TaskName = newTitle;
            TaskUId = taskUId;
        }

        public string TaskName { get; }
        public Guid TaskUId { get; }
    }
}
