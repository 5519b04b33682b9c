/*
 * Message identifying a program to remove from a task by the task Guid, the program name and its
 * execution order, all stored without checks.
 */
using System;

namespace TaskManager.Application.Messages.TaskManagerPresenter
{
    public sealed class RemoveProgramFromTask
    {
        public Guid TaskUniqueId { get; }
        public string ProgramName { get; }
        public int ProgramExecutionOrder { get; }

        public RemoveProgramFromTask(Guid taskUniqueId, string programName, int programExecutionOrder)
        {
            TaskUniqueId = taskUniqueId;
            ProgramName = programName;
            ProgramExecutionOrder = programExecutionOrder;
        }
    }
}
