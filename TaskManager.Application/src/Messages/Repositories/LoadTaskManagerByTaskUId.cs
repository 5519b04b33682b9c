/*
 * Request that finds the task manager through a task's unique Guid.
 */
using System;

namespace TaskManager.Application.Messages.Repositories
{
    public class LoadTaskManagerByTaskUId
    {
        public LoadTaskManagerByTaskUId(Guid taskUId) =>
            TaskUId = taskUId;

        public Guid TaskUId { get; }
    }
}
