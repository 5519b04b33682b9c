/*
 * Message carrying a task Guid and its new priority as a string.
 */
using System;

namespace TaskManager.Application.Messages.TaskManagerPresenter
{
    public sealed class UpdateTaskPriority
    {
        public Guid TaskUId { get; }
        public string NewPriority { get; }

        public UpdateTaskPriority(Guid taskUId, string newPriority)
        {
            // Only the Guid is checked: Guid.Empty throws an ArgumentException, while any priority
            // string, even null, is stored.
            if (taskUId == Guid.Empty)
                throw new ArgumentException(null, nameof(taskUId));

            TaskUId = taskUId;
            NewPriority = newPriority;
        }
    }
}
