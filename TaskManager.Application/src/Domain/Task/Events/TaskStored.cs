/*
 * Public domain event carrying the snapshot of a stored task, which can be read only inside the
 * assembly.
 */
using System.Text.Json.Serialization;
using AgentModel;

namespace TaskManager.Application.Domain.Task.Events;

public class TaskStored : DomainEvent
{
    internal TaskSnapshot Task { get; }

    internal TaskStored(TaskSnapshot task)
    {
        Task = task;
    }
}
