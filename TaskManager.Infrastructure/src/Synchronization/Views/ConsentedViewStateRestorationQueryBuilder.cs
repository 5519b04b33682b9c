/*
 * Builds per-view restoration SQL from each view's changelog and snapshot tables, and holds an
 * options class that restricts view loading to the snapshot cache. On first use the builder scans
 * the EF model. It pairs each view entity with the changelog and snapshot entities whose CLR types
 * the two type builders derive from the view type. The subclass writes one text per view, and the
 * texts are cached statically and passed with the commands to BuildQuery.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Commands.ViewsChangelog;
using TaskManager.Infrastructure.Views;
using TaskManager.Infrastructure.Views.Snapshots;
using Microsoft.EntityFrameworkCore.Metadata;

namespace TaskManager.Infrastructure.Synchronization.Views;

/// <inheritdoc />
public abstract class ConsentedViewStateRestorationQueryBuilder : IBuildConsentedViewStateRestorationQuery
{
	/// <summary>
	/// Static, so the texts built by the first instance serve every instance and subclass
	/// afterwards.
	/// </summary>
	private static IEnumerable<string> QueryBatches;
	private readonly IModel _model;
	private readonly IBuildMaterializedViewChangelogType _changelogTypeBuilder;
	private readonly IBuildMaterializedViewSnapshotType _snapshotTypeBuilder;

	protected ConsentedViewStateRestorationQueryBuilder(IModel model, IBuildMaterializedViewChangelogType changelogTypeBuilder, IBuildMaterializedViewSnapshotType snapshotTypeBuilder)
	{
		_model = model;
		_changelogTypeBuilder = changelogTypeBuilder;
		_snapshotTypeBuilder = snapshotTypeBuilder;
	}

	public IConsentedViewStateRestorationQuery Build(IEnumerable<ICommand> commands)
	{
		if (QueryBatches == null)
		{
			QueryBatches = BuildQueryTexts();
		}
		return BuildQuery(commands, QueryBatches);
	}

	protected abstract IConsentedViewStateRestorationQuery BuildQuery(IEnumerable<ICommand> commands, IEnumerable<string> queryBatches);

	private IEnumerable<string> BuildQueryTexts()
	{
		var result = new LinkedList<string>();
		var viewEntities = new List<IEntityType>();
		var snapshotTypes = new Dictionary<Type, IEntityType>();
		var changelogTypes = new Dictionary<Type, IEntityType>();
		foreach (var entity in this._model.GetEntityTypes())
		{
			if (typeof(IEventsBasedView).IsAssignableFrom(entity.ClrType))
			{
				viewEntities.Add(entity);
			}
			
			if (typeof(IViewSnapshot).IsAssignableFrom(entity.ClrType))
			{
				// Add throws ArgumentException if a CLR type repeats.
				snapshotTypes.Add(entity.ClrType, entity);
			}

			if (typeof(IViewChangelogEntry).IsAssignableFrom(entity.ClrType))
			{
				changelogTypes.Add(entity.ClrType, entity);
			}
		}

		foreach (var viewEntity in viewEntities)
		{
			// Both lookups throw KeyNotFoundException when a view lacks a changelog or snapshot
			// entity in the model. The changelog lookup runs first.
			var changelogEntity = changelogTypes[this._changelogTypeBuilder.Build(viewEntity.ClrType)];
			var snapshotEntity = snapshotTypes[this._snapshotTypeBuilder.Build(viewEntity.ClrType)];
			var queryBuilder = new StringBuilder();
			// A fresh builder per view keeps each batch to that view's text alone.
			this.BuildViewRestorationCommand(queryBuilder, viewEntity, changelogEntity, snapshotEntity);
			result.AddLast(queryBuilder.ToString());
		}

		return result;
	}

	protected abstract void BuildViewRestorationCommand(StringBuilder queryBuilder, IEntityType viewEntity, IEntityType changelogEntity, IEntityType snapshotEntity);
}

/// <summary>
/// Опции загрузки состояния материализованных представлений.
/// </summary>
public class UseOnlyInMemoryOptions : IViewRepositoryOptions
{
	public UseOnlyInMemoryOptions()
	{
		// Set only here and behind a private setter, so every instance reports true.
		this.UseOnlyCache = true;
	}
	
	/// <summary>
	/// Признак использования только кеша снимков состояния материализованных представлений без запросов в БД.
	/// </summary>
	public bool UseOnlyCache { get; private set; }
}
