/*
 * Domain event carrying a task's old and new file names and its new name; the previous task name
 * is not kept.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Task.Events;

internal sealed class TaskRenamed : DomainEvent
{
    internal string OldFileName { get; }

    internal string NewFileName { get; }

    internal string NewName { get; }

    internal TaskRenamed(string oldFileName, string newFileName, string newName)
    {
        OldFileName = oldFileName;
        NewName = newName;
        NewFileName = newFileName;
    }
}
