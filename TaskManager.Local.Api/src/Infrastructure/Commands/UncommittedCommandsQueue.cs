/*
 * Sets up the shared per-user uncommitted command queue for the local database, supplying its
 * table names, a LIMIT clause format and an empty read hint. It overrides dequeuing so that a
 * batch is marked with a commit time rather than removed. Commands that point back at a batch
 * command through SourceCommandId have RemoveDuringReversal cleared in the same save.
 */
using System.Linq;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventsSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Commands;
using TaskManager.Common.DataAccess;

namespace TaskManager.Local.Api.Infrastructure.Commands;

public class UncommittedCommandsQueue(
	ICreateCommandsContext commandsContextFactory,
	UserProfile userProfile,
	IDbConnectionFactory dbConnectionFactory,
	IEventStreamMappersRegistry eventStreamMappers,
	EventsTypesRegistry eventsTypes,
	IDeserializeEvent deserializeEvent)
	: UserUncommittedCommandsQueue<UncommittedCommandsQueue>(userProfile, dbConnectionFactory, eventStreamMappers, eventsTypes, deserializeEvent)
{
	private readonly ICreateCommandsContext _commandsContextFactory = commandsContextFactory;

	protected override string CommandsTableName => "commands_queue";

	protected override string EventsTableName => "events";

	protected override string EventsStreamTableName => "events_streams";

	protected override string LimitClauseFormat => "LIMIT {0}";

	protected override string ReadQueryHint => string.Empty;

	public override void Dequeue(CommandsBatch batch)
	{
		var commandsIds = batch.Commands.Select(x => x.CommandId).ToArray();

		using var context = _commandsContextFactory.Create();
		// Filtering by the current user means ids in the batch that belong to other users are left
		// untouched.
		var commands = context.CommandsQueue
			.Where(x => commandsIds.Contains(x.Id) && x.UserId == UserProfile.UserId.Value)
			.ToList();

		foreach (var command in commands)
		{
			command.CommittedAt = ApplicationTime.UtcNow;
		}

		// Selects the current user's commands whose SourceCommandId names a command in this batch.
		var reversalCommands = context.CommandsQueue
			.Where(x => x.SourceCommandId.HasValue && commandsIds.Contains(x.SourceCommandId.Value) && x.UserId == UserProfile.UserId.Value)
			.ToList();

		foreach (var command in reversalCommands)
		{
			command.RemoveDuringReversal = false;
		}

		// A single Save writes both the commit times and the cleared flags together.
		context.Save();
	}
}
