/*
 * Message naming a task by Guid; its internal constructor means only this assembly can create it.
 */
using System;

namespace TaskManager.Application.Messages.TaskManagerPresenter
{
    public sealed class RemoveTask
    {
        public Guid TaskUId { get; }

        internal RemoveTask(Guid taskUId) =>
            TaskUId = taskUId;
    }
}
