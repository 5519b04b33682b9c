/*
 * Builds the query that applies the materialized views changelog for a set of commands. On first
 * use it scans the EF model and pairs each entity implementing IEventsBasedView with the changelog
 * entity whose CLR type the changelog type builder derives from the view type. The subclass writes
 * one SQL text per view, and these texts are cached and passed with the commands to the subclass's
 * BuildQuery.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Commands.ViewsChangelog;

namespace TaskManager.Infrastructure.Synchronization.Views.Changelog;

/// <summary>
/// Строитель запроса применения изменений материализованных представлений.
/// </summary>
public abstract class ApplyCommandsChangelogQueryBuilder : IBuildApplyCommandsChangelogQuery
{
	/// <summary>
	/// Static, so the texts built by the first instance are reused by every instance and every
	/// subclass for the rest of the process.
	/// </summary>
	private static IEnumerable<string> QueryBatches;
	private readonly IModel _model;
	private readonly IBuildMaterializedViewChangelogType _changelogTypeBuilder;

	protected ApplyCommandsChangelogQueryBuilder(IModel model, IBuildMaterializedViewChangelogType changelogTypeBuilder)
	{
		_model = model;
		_changelogTypeBuilder = changelogTypeBuilder;
	}
	
	/// <inheritdoc />
	public IApplyCommandsChangelogQuery Build(IEnumerable<ICommand> commands)
	{
		// Fills the cache lazily; after the first Build the model is never scanned again.
		if (QueryBatches == null)
		{
			QueryBatches = this.BuildQueryText();
		}

		return this.BuildQuery(QueryBatches, commands);
	}

	protected abstract IApplyCommandsChangelogQuery BuildQuery(IEnumerable<string> queryBatches, IEnumerable<ICommand> commands);

	private IEnumerable<string> BuildQueryText()
	{
		var result = new LinkedList<string>();
		var viewEntities = new List<IEntityType>();
		var changelogTypes = new Dictionary<Type, IEntityType>();
		foreach (var entity in this._model.GetEntityTypes())
		{
			if (typeof(IEventsBasedView).IsAssignableFrom(entity.ClrType))
			{
				viewEntities.Add(entity);
			}

			if (typeof(IViewChangelogEntry).IsAssignableFrom(entity.ClrType))
			{
				// Dictionary.Add throws ArgumentException if the same CLR type turns up twice.
				changelogTypes.Add(entity.ClrType, entity);
			}
		}

		foreach (var viewEntity in viewEntities)
		{
			var commandBuilder = new StringBuilder();
			// Throws KeyNotFoundException when the model has no changelog entity for the derived
			// type, so every view needs one registered.
			var changelogEntity = changelogTypes[this._changelogTypeBuilder.Build(viewEntity.ClrType)];
			this.BuildChangelogApplicationQueryText(commandBuilder, viewEntity, changelogEntity);
			// Adds one text per view, in the order the model lists the view entities.
			result.AddLast(commandBuilder.ToString());
		}

		return result;
	}

	protected abstract void BuildChangelogApplicationQueryText(StringBuilder builder, IEntityType entityType, IEntityType changelogEntityType);
}
