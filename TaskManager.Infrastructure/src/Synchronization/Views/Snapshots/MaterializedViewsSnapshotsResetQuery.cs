/*
 * Clears the snapshot tables of materialized views, either all of them or the table of one type.
 * The builder asks the subclass for a reset command per snapshot entity found in the EF model, one
 * per line. It caches the all-views text in a static string and the per-type texts in a static
 * dictionary. A text is wrapped with fresh subclass parameters in a query object that runs it
 * through Dapper on a given connection.
 */
using Dapper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.Infrastructure.Commands.ViewsChangelog;
using TaskManager.Infrastructure.Views.Snapshots;

namespace TaskManager.Infrastructure.Synchronization.Views.Snapshots;

/// <summary>
/// Запрос обнуления таблиц снимков состояния материализованных представлений
/// </summary>
public class MaterializedViewsSnapshotsResetQuery
{
	private readonly string _queryText;
	
	private readonly object _parameters;

	public MaterializedViewsSnapshotsResetQuery(string queryText, object parameters)
	{
		this._queryText = queryText;
		this._parameters = parameters;
	}

	/// <summary>
	/// Метод выполнения запроса обнуления таблиц снимков состояния материализованных представлений.
	/// </summary>
	/// <param name="db">Соединение с БД.</param>
	public void Execute(IDbConnection db)
	{
		db.Execute(this._queryText, this._parameters);
	}
}

public abstract class MaterializedViewsSnapshotsResetQueryBuilder : IBuildMaterializedViewsSnapshotsResetQuery
{
	private readonly IModel _model;
	private static string QueryText;
	/// <summary>
	/// Keyed by the exact CLR type passed to BuildQueryForType.
	/// </summary>
	private static ConcurrentDictionary<Type, string> QueryTextByType;

	protected MaterializedViewsSnapshotsResetQueryBuilder(IModel model)
	{
		this._model = model;
		// Each construction replaces the shared dictionary with an empty one, so per-type texts
		// cached before a new builder is created are dropped.
		QueryTextByType = new ConcurrentDictionary<Type, string>();	
	}
	
	public MaterializedViewsSnapshotsResetQuery BuildQueryForAllViews()
	{
		if (QueryText == null)
		{
			QueryText = this.BuildResetQueryText();
		}
		
		return new MaterializedViewsSnapshotsResetQuery(QueryText, this.BuildResetQueryParameters());
	}

	public MaterializedViewsSnapshotsResetQuery BuildQueryForType(Type type)
	{
		// Two concurrent callers may both miss and build a text. TryAdd keeps whichever arrives
		// first and does not throw on a duplicate key.
		if (!QueryTextByType.TryGetValue(type, out var queryText))
		{
			queryText = this.BuildResetQueryTextForType(type);
			QueryTextByType.TryAdd(type, queryText);
		}
		
		return new MaterializedViewsSnapshotsResetQuery(queryText, this.BuildResetQueryParameters());
	}

	protected abstract string BuildSnapshotTypeTableResetCommand(IEntityType entityType);

	protected abstract object BuildResetQueryParameters();
	
	private string BuildResetQueryText()
	{
		var queryTextBuilder = new StringBuilder();
		foreach (var entityType in this._model.GetEntityTypes())
		{
			if (typeof(IViewSnapshot).IsAssignableFrom(entityType.ClrType))
			{
				queryTextBuilder.AppendLine(this.BuildSnapshotTypeTableResetCommand(entityType));
			}
		}

		return queryTextBuilder.ToString();
	}

	private string BuildResetQueryTextForType(Type type)
	{
		var queryTextBuilder = new StringBuilder();
		// Matches the exact CLR type rather than checking for IViewSnapshot. A type absent from
		// the model yields an empty text, and that empty text is cached too.
		foreach (var entityType in this._model.GetEntityTypes().Where(entityType => entityType.ClrType == type))
		{
			queryTextBuilder.AppendLine(this.BuildSnapshotTypeTableResetCommand(entityType));
		}

		return queryTextBuilder.ToString();
	}
}
