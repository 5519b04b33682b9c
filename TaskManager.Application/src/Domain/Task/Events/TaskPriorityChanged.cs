/*
 * Domain event carrying a task id and its new priority as an untyped object; an empty task id
 * throws ArgumentException.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Task.Events;

internal sealed class TaskPriorityChanged : DomainEvent
{
    internal Guid TaskUId { get; }

    internal object NewPriorityValue { get; }

    internal TaskPriorityChanged(Guid taskUId, object newPriorityValue)
    {
        TaskUId = taskUId != default ? taskUId : throw new ArgumentException(null, nameof(taskUId));
        NewPriorityValue = newPriorityValue;
    }
}
