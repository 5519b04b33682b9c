/*
 * Aggregate command carrying the unique id of the task to remove.
 */
using System.Text.Json.Serialization;
using AgentModel;

namespace TaskManager.Application.Domain.Task.Commands;

internal sealed class RemoveTask : AggregateCommand
{
    internal Guid TaskUId { get; }
    
    internal RemoveTask(Guid taskUId)
    {
        TaskUId = taskUId;
    }
}
