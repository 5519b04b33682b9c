using TaskManager.EventSourcing.Commands;

namespace TaskManager.Tests.ClientApi;

/// <summary>
/// Keeps the commands a controller sends, in place of the program's commands bus.
/// </summary>
internal class SentCommands : IDispatchCommand
{
    public List<ICommand> Sent { get; } = [];

    public Task<string> SendAsync<TCommand>(TCommand command) where TCommand : ICommand
    {
        Sent.Add(command);
        return Task.FromResult("c" + Sent.Count);
    }

    public Task<string> SendAsync<TCommand>(IReadOnlyCollection<TCommand> commands) where TCommand : ICommand
    {
        Sent.AddRange(commands.Cast<ICommand>());
        return Task.FromResult("c" + Sent.Count);
    }
}
