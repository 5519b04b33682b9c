/*
 * Forwards commands, one at a time or as a collection, to the commands bus. Every send is tagged
 * with the same source object, built once in the constructor, which marks the commands as coming
 * from a background operation.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Infrastructure;

public class BackgroundOperationCommandsDispatcher : IDispatchCommandsForBackgroundOperation
{
    private readonly ICommandsBus _commandsBus;
    private readonly ICommandSource _source;

    public BackgroundOperationCommandsDispatcher(ICommandsBus commandsBus)
    {
        _commandsBus = commandsBus;
        // The source is built once and reused for every send, so all commands from this dispatcher
        // carry identical SourceId and DeviceId values.
        _source = new BackgroundOperationCommandSource();
    }

    public Task<string> SendAsync<TCommand>(TCommand command) where TCommand : ICommand
    {
        return _commandsBus.SendAsync(command, _source);
    }

    public Task<string> SendAsync<TCommand>(IReadOnlyCollection<TCommand> commands) where TCommand : ICommand
    {
        return _commandsBus.SendAsync(commands, _source);
    }

    internal class BackgroundOperationCommandSource : ICommandSource
    {
        public BackgroundOperationCommandSource()
        {
            // The SourceId is a fixed literal and DeviceId is Unknown, so nothing here ties these
            // commands to a user's device.
            SourceId = "background-operation";
            DeviceId = DeviceId.Unknown;
        }

        public string SourceId { get; }
        public DeviceId DeviceId { get; }
    }
}
