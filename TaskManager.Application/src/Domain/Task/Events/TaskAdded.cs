/*
 * Domain event carrying the snapshot of an added task.
 */
using System.Text.Json.Serialization;
using AgentModel;

namespace TaskManager.Application.Domain.Task.Events;

internal class TaskAdded(TaskSnapshot task) : DomainEvent
{
    public TaskSnapshot Task { get; } = task;
}
