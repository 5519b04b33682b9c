/*
 * Sends commands to a queue: every command in a call is validated first, then each is stamped with
 * its source and enqueued one at a time, and the returned ids are folded into one batch id string.
 * Because validation finishes before the first enqueue, a validator that throws stops the whole
 * call with nothing queued. The single-command overload wraps the command in a one-element array
 * and goes through the same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Common;
using TaskManager.Common.Extensions.String;

namespace TaskManager.EventSourcing.Commands
{
    public partial class CommandsBus : ICommandsBus
    {
        private static readonly PropertyInfo CommandSourcePropertyInfo;
        private static readonly PropertyInfo CommandSourceDeviceIdPropertyInfo;

        private readonly IEnqueueCommand _commandsQueue;
        private readonly ICreateCommandValidators _validatorsFactory;
        private readonly ILogger _logger;

        /// <summary>
        /// Looks up the two properties once per process; they are declared on Command, so SetValue
        /// needs the command to be a Command instance.
        /// </summary>
        static CommandsBus()
        {
            CommandSourcePropertyInfo = typeof(Command).GetProperty(nameof(Command.SourceId));
            CommandSourceDeviceIdPropertyInfo = typeof(Command).GetProperty(nameof(Command.SourceDeviceId));
        }

        public CommandsBus(IEnqueueCommand commandsQueue, ILoggerFactory loggerFactory, ICreateCommandValidators validatorsFactory)
        {
            _commandsQueue = commandsQueue;
            _logger = loggerFactory.CreateLogger("CommandsBus");
            _validatorsFactory = validatorsFactory;
        }

        public async Task<string> SendAsync<TCommand>(TCommand command, ICommandSource source) where TCommand : ICommand
        {
            var result = await SendAsync<TCommand>(new[] { command }, source);
            return result;
        }

        public async Task<string> SendAsync<TCommand>(IReadOnlyCollection<TCommand> commands, ICommandSource source)
            where TCommand : ICommand
        {
            #region Validate commands

            foreach (var command in commands)
            {
                // Validators are chosen by the static type TCommand, not the command's runtime
                // type, and each must implement IValidateCommand<TCommand> or the cast throws.
                var validators = _validatorsFactory.Create(typeof(TCommand)).Cast<IValidateCommand<TCommand>>();

                foreach (var validator in validators)
                {
                    validator.Validate(command);
                }
            }

            #endregion

            var commandIds = new HashSet<string>(commands.Count);

            foreach (var command in commands)
            {
                var updatedCommand = ApplyCommandSourceProperties(command, source);

                Log.EnqueueCommand(_logger, updatedCommand.GetType().Name);

                var commandId = await _commandsQueue.EnqueueCommand(updatedCommand);
                // This check runs after EnqueueCommand returns, so the duplicate and all earlier
                // commands are already queued when it throws.
                if (commandIds.Contains(commandId))
                {
                    throw new InvalidOperationException($"Duplicated command id found. CommandId: {commandId}, Existing ids: {string.Join(',', commandIds)}");
                }
                commandIds.Add(commandId);
            }

            // Example: ids 5 and 7 join to "5,7", whose UTF-8 bytes encode as NSw3 before the
            // URL-safe conversion.
            var batchId = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join(",", commandIds)))
                .ToBase64UrlSafeString();
            return batchId;
        }

        private static ICommand ApplyCommandSourceProperties(ICommand command, ICommandSource source)
        {
            // A command that already has a SourceId keeps both its SourceId and its device id;
            // with a null source the values become "??" and DeviceId.Unknown.
            if (command.SourceId == null)
            {
                CommandSourcePropertyInfo.SetValue(command, source?.SourceId ?? "??");
                CommandSourceDeviceIdPropertyInfo.SetValue(command, source != null ? source.DeviceId : DeviceId.Unknown);
            }

            return command;
        }

        private static partial class Log
        {
            private const LogLevel CommandsBusLogLevel = LogLevel.Trace;

            [LoggerMessage(0, CommandsBusLogLevel, "Enqueue command {CommandType}")]
            public static partial void EnqueueCommand(ILogger logger, string commandType);
        }
    }
}
