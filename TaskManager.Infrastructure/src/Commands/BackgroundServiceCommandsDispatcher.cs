/*
 * Sends commands to the commands bus tagged with one fixed source, used by background work that
 * has no user device. Single commands and collections both go through the bus unchanged except for
 * that source.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Commands
{
    public class BackgroundServiceCommandsDispatcher : IDispatchCommand
    {
        private readonly ICommandsBus _commandsBus;
        private readonly ICommandSource _source;

        public BackgroundServiceCommandsDispatcher(ICommandsBus commandsBus)
        {
            _commandsBus = commandsBus;
            // One source instance is created per dispatcher and passed with every send.
            _source = new BackgroundServiceCommandSource();
        }

        public Task<string> SendAsync<TCommand>(TCommand command)
            where TCommand : ICommand
        {
            return _commandsBus.SendAsync(command, _source);
        }

        public Task<string> SendAsync<TCommand>(IReadOnlyCollection<TCommand> commands)
            where TCommand : ICommand
        {
            return _commandsBus.SendAsync(commands, _source);
        }

        /// <summary>
        /// Fixed source with id "service" and DeviceId.Unknown; both are set in the constructor and
        /// never change.
        /// </summary>
        internal class BackgroundServiceCommandSource : ICommandSource
        {
            public BackgroundServiceCommandSource()
            {
                SourceId = "service";
                DeviceId = DeviceId.Unknown;
            }

            public string SourceId { get; }
            public DeviceId DeviceId { get; }
        }
    }
}
