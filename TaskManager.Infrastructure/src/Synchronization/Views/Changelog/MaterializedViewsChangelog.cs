/*
 * Gives access to the changelog of materialized views. It reads one command's entries from every
 * changelog type and removes single entries through the views context. Clearing, removing and
 * applying are delegated to query builders. Reset runs on the connection given at construction,
 * while the per-command remove and apply run on the connection and transaction the caller passes.
 */
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Commands.ViewsChangelog;
using TaskManager.Infrastructure.Views;
using System.Data;

namespace TaskManager.Infrastructure.Synchronization.Views.Changelog;

/// <summary>
/// Журнал изменений материализованных представлений.
/// </summary>
public class MaterializedViewsChangelog : IMaterializedViewsChangelog
{
	private readonly IMaterializedViewsContext _context;

	private readonly IMaterializedViewChangelogTypesRepository _materializedViewChangelogTypes;
	
	private readonly IBuildMaterializedChangelogResetQuery _materializedViewsChangelogResetQueryBuilder;

	private readonly IDbConnection _db;
	private readonly IBuildRemoveCommandsChangelogQuery _removeCommandsChangelogQueryBuilder;
	private readonly IBuildApplyCommandsChangelogQuery _applyCommandsChangelogQueryBuilder;

	public MaterializedViewsChangelog(IDbConnection db, IMaterializedViewsContext context, IMaterializedViewChangelogTypesRepository materializedViewChangelogTypes, IBuildMaterializedChangelogResetQuery materializedViewsChangelogResetQueryBuilder, IBuildRemoveCommandsChangelogQuery removeCommandsChangelogQueryBuilder, IBuildApplyCommandsChangelogQuery applyCommandsChangelogQueryBuilder)
	{
		this._context = context;
		this._materializedViewChangelogTypes = materializedViewChangelogTypes;
		this._materializedViewsChangelogResetQueryBuilder = materializedViewsChangelogResetQueryBuilder;
		this._db = db;
		this._removeCommandsChangelogQueryBuilder = removeCommandsChangelogQueryBuilder;
		this._applyCommandsChangelogQueryBuilder = applyCommandsChangelogQueryBuilder;
	}

	public IEnumerable<IViewChangelogEntry> GetChangesByCommand(ICommand command)
	{
		var changelogEntries = new List<IViewChangelogEntry>();
		// Runs one query per changelog type, each materialized with ToList. With three types, for
		// example, three queries run and their results are appended in type order.
		foreach (var viewChangelogEntryType in this._materializedViewChangelogTypes.GetChangelogEntryTypes())
		{
			var entries = this._context
				.Query<IViewChangelogEntry>(viewChangelogEntryType)
				.Where(x => x.CommandId == command.CommandId)
				.ToList();
			
			changelogEntries.AddRange(entries);
		}


		return changelogEntries;
	}

	public void Remove(IViewChangelogEntry changelogEntry)
	{
		// Unlike the other operations here, removal goes through the context rather than a
		// connection.
		this._context.Remove(changelogEntry);
	}

	public void Reset()
	{
		var commandWrapper = this._materializedViewsChangelogResetQueryBuilder.Build();
		// Runs on the stored connection with no transaction.
		commandWrapper.Execute(this._db);
	}

	public void RemoveChangelogForCommands(IEnumerable<ICommand> commands, IDbConnection db, IDbTransaction transaction)
	{
		// Running inside the caller's transaction lets this deletion commit or roll back together
		// with the caller's other work.
		var query = this._removeCommandsChangelogQueryBuilder.Build(commands);
		query.Execute(db, transaction);
	}

	public void ApplyChangelogForCommands(IEnumerable<ICommand> commands, IDbConnection db, IDbTransaction transaction)
	{
		// Uses the same caller-supplied connection and transaction as the removal, so both can
		// take part in one transaction.
		var query = this._applyCommandsChangelogQueryBuilder.Build(commands);
		query.Execute(db, transaction);
	}
}
