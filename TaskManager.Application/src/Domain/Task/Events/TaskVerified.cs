/*
 * Domain event carrying the component id of a task that was verified.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Task.Events;

internal class TaskVerified : DomainEvent
{
    public Guid TaskComponentUId { get; }

    public TaskVerified(Guid taskComponentUId)
    {
        TaskComponentUId = taskComponentUId;
    }
}
