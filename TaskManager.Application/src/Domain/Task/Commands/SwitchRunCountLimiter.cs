/*
 * Aggregate command that turns the run count limiter on or off.
 */
using AgentModel;

namespace TaskManager.Application.Domain.Task.Commands;

internal sealed class SwitchRunCountLimiter : AggregateCommand
{
    internal bool IsEnabled { get; }

    internal SwitchRunCountLimiter(bool isEnabled)
    {
        IsEnabled = isEnabled;
    }
}
