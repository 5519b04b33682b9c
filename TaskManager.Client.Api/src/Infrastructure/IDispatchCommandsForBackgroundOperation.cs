using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Infrastructure;

/// <summary>
/// Sends commands on behalf of a background operation rather than a user device.
/// </summary>
public interface IDispatchCommandsForBackgroundOperation
{
    Task<string> SendAsync<TCommand>(TCommand command) where TCommand : ICommand;

    Task<string> SendAsync<TCommand>(IReadOnlyCollection<TCommand> commands) where TCommand : ICommand;
}
