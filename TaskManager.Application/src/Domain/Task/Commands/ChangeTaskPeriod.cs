/*
 * Aggregate command carrying the new task period as a string.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Task.Commands;

internal sealed class ChangeTaskPeriod(string newPeriod) : AggregateCommand
{
    public string NewPeriod { get; } = newPeriod;
}
