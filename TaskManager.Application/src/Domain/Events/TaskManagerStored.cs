/*
 * Domain event recording that the task manager with the given component id was stored.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Events;

internal sealed class TaskManagerStored : DomainEvent
{
    internal Guid ComponentUId { get; }

    internal TaskManagerStored(Guid componentUId)
    {
        ComponentUId = componentUId;
    }
}
