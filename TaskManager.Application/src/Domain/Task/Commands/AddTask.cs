/*
 * Aggregate command carrying the unique id of the task to add.
 */
using System.Text.Json.Serialization;
using AgentModel;

namespace TaskManager.Application.Domain.Task.Commands;

internal sealed class AddTask(Guid taskUniqueId) : AggregateCommand
{
    public Guid TaskUniqueId { get; } = taskUniqueId;
}
