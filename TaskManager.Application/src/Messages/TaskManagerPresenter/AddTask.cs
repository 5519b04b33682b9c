/*
 * Message describing a task to add: its Guid, a priority kept as a string and a task name, all
 * stored without validation.
 */
using System;

namespace TaskManager.Application.Messages.TaskManagerPresenter
{
    public sealed class AddTask
    {
        public Guid UniqueId { get; }
        public string PriorityValue { get; }
        public string TaskName { get; }

        public AddTask(Guid uniqueId, string priorityValue, string taskName)
        {
            UniqueId = uniqueId;
            PriorityValue = priorityValue;
            TaskName = taskName;
        }
    }
}
