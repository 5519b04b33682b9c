/*
 * Sends commands to the commands bus under one fixed source, with id "ai-assistant" and an unknown
 * device, so each command carries the same source identity. The single-command and batch overloads
 * both pass through that source.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.IssueAssistance.Infrastructure;

public class AssistantCommandsDispatcher :
    IDispatchAssistantCommands,
    IDispatchCommand
{
    private readonly ICommandsBus _commandsBus;
    private readonly ICommandSource _source;

    public AssistantCommandsDispatcher(ICommandsBus commandsBus)
    {
        _commandsBus = commandsBus;
        // Created once per dispatcher and reused by every send; it has only get-only properties.
        _source = new AssistantCommandSource();
    }

    public Task<string> SendAsync<TCommand>(TCommand command) where TCommand : ICommand
    {
        return _commandsBus.SendAsync(command, _source);
    }

    public Task<string> SendAsync<TCommand>(IReadOnlyCollection<TCommand> commands) where TCommand : ICommand
    {
        return _commandsBus.SendAsync(commands, _source);
    }

    internal class AssistantCommandSource : ICommandSource
    {
        public AssistantCommandSource()
        {
            SourceId = "ai-assistant";
            DeviceId = DeviceId.Unknown;
        }

        public string SourceId { get; }
        public DeviceId DeviceId { get; }
    }
}
