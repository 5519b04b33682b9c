/*
 * Keeps each user's commands in a database queue table and moves them through their lifecycle.
 * EnqueueCommand adds a row through an Entity Framework context, and Peek reads the current user's
 * lowest-id row that is neither executed nor removed. Dequeue, Remove and RemoveErrored then mark
 * that row with raw SQL run through Dapper, each in its own transaction, and throw
 * CommandOptimisticConcurrencyException unless exactly one row changed. The table name and the
 * three SQL strings are static, so they are built on first use and shared by every instance.
 * CheckCommandStatus reports the status of the given ids and of every command whose source command
 * id chains back to them.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Commands
{
    public class UserCommandsQueue : IEnqueueCommand, IPendingCommandsQueue, ICheckCommandsStatus
    {
        private readonly ICreateCommandsContext _commandsContextFactory;
        private readonly ISerializeCommand _serializeCommand;
        private readonly IDeserializeCommand _deserializeCommand;
        private readonly UserProfile _userProfile;
        private readonly IProvideSourceCommandId _sourceCommandIdProvider;
        private readonly ICreateCommandsDbConnection _commandsDbConnectionFactory;
        /// <summary>
        /// Static cache of the mapped table name, filled by GetQueueTableName; the SQL fields below
        /// are likewise built on their first call and reused afterwards.
        /// </summary>
        private static string QueueTableName;
        private static string MarkCommandAsExecutedSql;
        private static string RemoveCommandSql;
        private static string RemoveErroredCommandSql;
        private readonly ILogger _logger;

        public UserCommandsQueue(
            ICreateCommandsContext commandsContextFactory,
            ISerializeCommand serializeCommand,
            IDeserializeCommand deserializeCommand,
            UserProfile userProfile,
            IProvideSourceCommandId sourceCommandIdProvider,
            ICreateCommandsDbConnection commandsDbConnectionFactory,
            ILoggerFactory loggerFactory)
        {
            _serializeCommand = serializeCommand;
            _deserializeCommand = deserializeCommand;
            _userProfile = userProfile;
            _sourceCommandIdProvider = sourceCommandIdProvider;
            _commandsDbConnectionFactory = commandsDbConnectionFactory;
            _commandsContextFactory = commandsContextFactory;
            _logger = loggerFactory.CreateLogger("Commands.UserCommandsQueue");
        }

        public async Task<string> EnqueueCommand(ICommand command)
        {
            var serializedCommand = _serializeCommand.Serialize(command);
            _logger.LogTrace($"Enqueuing command {command.GetType().Name}");

            // Disposed asynchronously when the method returns, after the save.
            await using var context = _commandsContextFactory.Create();

            // Stored on the row as its source command id; CheckCommandStatus later uses this link
            // to list the row as nested under that command.
            var sourceCommandId = _sourceCommandIdProvider.GetSourceCommandId();
            var reverseCommand = false;

            // Only transient commands can set the reversal flag; every other command is stored
            // with false.
            if (command is ITransientCommand transientCommand)
            {
                reverseCommand = transientCommand.RemoveDuringReversal;
            }

            var queueEntity = new CommandsQueueEntity(
                userId: _userProfile.UserId!,
                sourceId: command.SourceId,
                sourceDeviceId: command.SourceDeviceId,
                data: serializedCommand,
                createdAt: ApplicationTime.UtcNow,
                sourceCommandId,
                removeDuringReversal: reverseCommand);

            await context.CommandsQueue.AddAsync(queueEntity);
            await context.SaveAsync();

            // The id is read from the entity after SaveAsync, so it is the value the row was saved
            // with.
            _logger.LogTrace($"Command {command.GetType().Name} enqueued with id {queueEntity.Id}");

            return queueEntity.Id.ToString();
        }

        void IPendingCommandsQueue.Remove(ICommand command)
        {
            // The RemovedAt IS NULL filter makes a second Remove of the same command match zero
            // rows and throw below.
            RemoveCommandSql ??= $@"
UPDATE {GetQueueTableName(_commandsContextFactory)}
SET [RemovedAt] = @removedAt
WHERE [Id] = @commandId
  AND [RemovedAt] IS NULL
";

            using var connection = _commandsDbConnectionFactory.Create();
            connection.Open();

            using var transaction = connection.BeginTransaction();

            var updated = connection.Execute(RemoveCommandSql, new { commandId = command.CommandId, removedAt = ApplicationTime.UtcNow }, transaction);

            if (updated != 1)
            {
                // Thrown before Commit, so the transaction is disposed uncommitted and the update
                // is rolled back.
                throw new CommandOptimisticConcurrencyException($"Expected to affect 1 row, but affected {updated}");
            }

            transaction.Commit();
        }

        void IPendingCommandsQueue.RemoveErrored(ICommand command)
        {
            // Same as Remove, but also sets Errored, which CheckCommandStatus reports as Errored
            // instead of Removed.
            RemoveErroredCommandSql ??= $@"
UPDATE {GetQueueTableName(_commandsContextFactory)}
SET [RemovedAt] = @removedAt, Errored = 1
WHERE [Id] = @commandId
  AND [RemovedAt] IS NULL
";

            using var connection = _commandsDbConnectionFactory.Create();
            connection.Open();

            using var transaction = connection.BeginTransaction();

            var updated = connection.Execute(RemoveErroredCommandSql, new { commandId = command.CommandId, removedAt = ApplicationTime.UtcNow }, transaction);

            if (updated != 1)
            {
                throw new CommandOptimisticConcurrencyException($"Expected to affect 1 row, but affected {updated}");
            }

            transaction.Commit();
        }

        void IPendingCommandsQueue.Dequeue(ICommand command, CommandGroupId commandsExecutionGroupId)
        {
            // Only rows that are neither executed nor removed match, so dequeuing twice or after
            // removal throws. An empty GroupId takes the execution group (empty becomes "g1"),
            // while an existing value such as "g0" is kept; AttemptId goes up by one on each
            // dequeue.
            MarkCommandAsExecutedSql ??= $@"
UPDATE {GetQueueTableName(_commandsContextFactory)}
SET [ExecutedAt] = @executedAt
  , [GroupId]    = CASE WHEN [GroupId] = '' THEN @commandsExecutionGroupId ELSE [GroupId] END
  , [AttemptId]  = AttemptId + 1
WHERE [Id] = @commandId
  AND [ExecutedAt] IS NULL
  AND [RemovedAt] IS NULL
";

            using var connection = _commandsDbConnectionFactory.Create();

            connection.Open();

            using var transaction = connection.BeginTransaction();

            var updated = connection.Execute(MarkCommandAsExecutedSql, new { commandId = command.CommandId, executedAt = ApplicationTime.UtcNow, commandsExecutionGroupId = commandsExecutionGroupId.Value }, transaction: transaction);

            if (updated != 1)
            {
                throw new CommandOptimisticConcurrencyException($"Expected to affect 1 row, but affected {updated}");
            }

            transaction.Commit();
        }

        ICommand IPendingCommandsQueue.Peek()
        {
            // Synchronous dispose, because this method is not async.
            using var commandsContext = _commandsContextFactory.Create();

            // Filters on the current user only and orders by Id, so the lowest-id pending command
            // comes first.
            var unexecutedCommand = commandsContext.CommandsQueue
                .Where(x => x.UserId == _userProfile.UserId.Value && x.ExecutedAt.HasValue == false && x.RemovedAt.HasValue == false)
                .OrderBy(x => x.Id)
                .Select(x => new
                {
                    x.Id,
                    x.Data,
                    x.AttemptId,
                    x.SourceId,
                    x.GroupId,
                    x.RemoveDuringReversal,
                    x.SourceDeviceId
                })
                .FirstOrDefault();

            // Returns null when the user has no pending command. Otherwise the row's metadata goes
            // into the deserialized command, whose CommandId later lets Dequeue or Remove target
            // the same row.
            return unexecutedCommand is null
                ? null
                : _deserializeCommand.Deserialize(
                    unexecutedCommand.Data,
                    unexecutedCommand.Id,
                    unexecutedCommand.AttemptId,
                    unexecutedCommand.SourceId!,
                    unexecutedCommand.SourceDeviceId!,
                    unexecutedCommand.GroupId,
                    unexecutedCommand.RemoveDuringReversal);
        }

        /// <summary>
        /// Reads the table name from the context's entity mapping only while the cache is null;
        /// later calls create no context.
        /// </summary>
        private static string GetQueueTableName(ICreateCommandsContext commandsContextFactory)
        {
            if (QueueTableName != null)
            {
                return QueueTableName;
            }

            using var commandsContext = commandsContextFactory.Create();

            QueueTableName = commandsContext.GetMappedTable<CommandsQueueEntity>();

            return QueueTableName;
        }

        /// <summary>
        /// Ids are parsed with long.Parse, so a non-numeric id throws FormatException, and ids with
        /// no row are left out of the result. A row with ExecutedAt set reports Executed even if it
        /// is also removed; otherwise a removed row reports Errored or Removed, and anything else
        /// reports Queued.
        /// </summary>
        public async Task<IReadOnlyCollection<CommandInfo>> CheckCommandStatus(IEnumerable<string> commandIds)
        {
            await using var commandsContext = _commandsContextFactory.Create();

            var commandIdsArray = commandIds.Select(long.Parse).ToArray();

            var dbCommands = await commandsContext.CommandsQueue
                .Where(c => commandIdsArray.Contains(c.Id))
                .Select(c => new CommandInfo(
                    c.Id.ToString(),
                    c.ExecutedAt.HasValue ? CommandStatus.Executed : c.RemovedAt.HasValue ? c.Errored ? CommandStatus.Errored : CommandStatus.Removed : CommandStatus.Queued))
                .ToListAsync();

            var commandInfos = new List<CommandInfo>(dbCommands);
            // Walks descendants with a stack: each popped id is queried for rows naming it as
            // source, and those rows are pushed too. For example, 5 with child 9 and grandchild 12
            // yields 5, 9, 12, at one query per command visited. A requested id that is also
            // nested under another requested id is listed twice.
            var parentCommandIdentifiersStack = new Stack<long>();

            foreach (var commandInfo in commandInfos)
            {
                parentCommandIdentifiersStack.Push(long.Parse(commandInfo.CommandId));
            }

            while (parentCommandIdentifiersStack.TryPop(out var parentCommandId))
            {
                var nestedCommands = await commandsContext.CommandsQueue
                    .Where(c => c.SourceCommandId.HasValue && c.SourceCommandId.Value == parentCommandId)
                    .Select(c => new CommandInfo(
                        c.Id.ToString(),
                        c.ExecutedAt.HasValue ? CommandStatus.Executed : c.RemovedAt.HasValue ? c.Errored ? CommandStatus.Errored : CommandStatus.Removed : CommandStatus.Queued))
                    .ToListAsync();

                foreach (var commandInfo in nestedCommands)
                {
                    parentCommandIdentifiersStack.Push(long.Parse(commandInfo.CommandId));
                }

                commandInfos.AddRange(nestedCommands);
            }

            return commandInfos;
        }
    }
}
