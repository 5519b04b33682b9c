/*
 * Clears every changelog table of materialized views. The builder scans the EF model once for
 * entities implementing IViewChangelogEntry and joins the subclass's per-table reset commands into
 * one text, one command per line. It caches that text in a static field. Each Build pairs the text
 * with fresh parameters from the subclass in a query object, which sends it through Dapper in a
 * single Execute call.
 */
using Dapper;
using System.Data;
using System.Text;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.Infrastructure.Commands.ViewsChangelog;

namespace TaskManager.Infrastructure.Synchronization.Views.Changelog;

/// <summary>
/// Запрос обнуления журналов изменений материализованных представлений
/// </summary>
public class MaterializedChangelogResetQuery
{
	private readonly string _queryText;
	
	private readonly object _parameters;

	public MaterializedChangelogResetQuery(string queryText, object parameters)
	{
		this._queryText = queryText;
		this._parameters = parameters;
	}

	/// <summary>
	/// Метод выполнения запроса обнуления журналов изменений материализованных представлений.
	/// </summary>
	/// <param name="db">Соединение с БД.</param>
	public void Execute(IDbConnection db)
	{
		// Dapper sends the whole multi-command text at once with the parameter object, and no
		// transaction is passed.
		db.Execute(this._queryText, this._parameters);
	}
}

public abstract class MaterializedChangelogResetQueryBuilder : IBuildMaterializedChangelogResetQuery
{
	private readonly IModel _model;
	/// <summary>
	/// Shared by all instances and subclasses; it is filled on the first Build and reused
	/// afterwards.
	/// </summary>
	private static string QueryText;

	protected MaterializedChangelogResetQueryBuilder(IModel model)
	{
		this._model = model;
	}
	
	public MaterializedChangelogResetQuery Build()
	{
		if (QueryText == null)
		{
			QueryText = this.BuildResetQueryText();
		}
		
		// The parameters are rebuilt on every call, while the text comes from the cache.
		return new MaterializedChangelogResetQuery(QueryText, this.BuildResetQueryParameters());
	}

	protected abstract string BuildChangelogTypeTableResetCommand(IEntityType entityType);

	protected abstract object BuildResetQueryParameters();
	
	private string BuildResetQueryText()
	{
		var queryTextBuilder = new StringBuilder();
		foreach (var entityType in this._model.GetEntityTypes())
		{
			if (typeof(IViewChangelogEntry).IsAssignableFrom(entityType.ClrType))
			{
				queryTextBuilder.AppendLine(this.BuildChangelogTypeTableResetCommand(entityType));
			}
		}

		// If the model has no changelog entities, this is an empty string.
		return queryTextBuilder.ToString();
	}
}
