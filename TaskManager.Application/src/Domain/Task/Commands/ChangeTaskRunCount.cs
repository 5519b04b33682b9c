using AgentModel;

namespace TaskManager.Application.Domain.Task.Commands;

/// <summary>
/// Command to change the run count; the value stays as unparsed text.
/// </summary>
internal sealed class ChangeTaskRunCount(string newRunCount) : AggregateCommand
{
    public string NewRunCount { get; } = newRunCount;
}
