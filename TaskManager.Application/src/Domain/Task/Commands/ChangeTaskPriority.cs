/*
 * Aggregate command carrying the new task priority as a string.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Task.Commands;

/// <summary>
/// Aggregate command carrying the new task run count as a string.
/// </summary>
internal sealed class ChangeTaskPriority(string newPriority) : AggregateCommand
{
    public string NewPriority { get; } = newPriority;
}
