/*
 * Request for the component Guid of a task manager, keyed by a task's unique Guid.
 */
using System;

namespace TaskManager.Application.Messages.Repositories
{
    public class LoadTaskManagerComponentUIdByTaskUId
    {
        public LoadTaskManagerComponentUIdByTaskUId(Guid taskUId) =>
            TaskUId = taskUId;

        public Guid TaskUId { get; }
    }
}
