using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.IssueAssistance.Infrastructure;

/// <summary>
/// Sends the commands the AI assistant issues, apart from those of the user.
/// </summary>
public interface IDispatchAssistantCommands
{
    Task<string> SendAsync<TCommand>(TCommand command) where TCommand : ICommand;

    Task<string> SendAsync<TCommand>(IReadOnlyCollection<TCommand> commands) where TCommand : ICommand;
}
