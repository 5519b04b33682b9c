/*
 * Builds the query that deletes changelog entries for a set of commands. On first use it scans the
 * EF model for entities implementing IViewChangelogEntry and joins one subclass-made command per
 * table, one per line. The text is cached in a static field shared by all instances and
 * subclasses, then handed with the commands to the subclass's BuildQuery.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Commands.ViewsChangelog;

namespace TaskManager.Infrastructure.Synchronization.Views.Changelog;

/// <summary>
/// Строитель запроса удаления записей журнала изменений материализованных представлений.
/// </summary>
public abstract class RemoveCommandsChangelogQueryBuilder : IBuildRemoveCommandsChangelogQuery
{
	private static string QueryText;
	private readonly IModel _model;

	protected RemoveCommandsChangelogQueryBuilder(IModel model)
	{
		this._model = model;
	}
	
	/// <inheritdoc />
	public IRemoveCommandsChangelogQuery Build(IEnumerable<ICommand> commands)
	{
		if (QueryText == null)
		{
			QueryText = this.BuildQueryText();
		}
		return this.BuildQuery(QueryText, commands);
	}

	protected abstract IRemoveCommandsChangelogQuery BuildQuery(string queryText, IEnumerable<ICommand> commands);

	/// <summary>
	/// Supplies the per-table command that goes into the cached text; it is called only while that
	/// text is first built.
	/// </summary>
	protected abstract string BuildChangelogTypeTableResetCommand(IEntityType entityType);
	
	private string BuildQueryText()
	{
		var builder = new StringBuilder();
		foreach (var entityType in this._model.GetEntityTypes())
		{
			if (typeof(IViewChangelogEntry).IsAssignableFrom(entityType.ClrType))
			{
				builder.AppendLine(this.BuildChangelogTypeTableResetCommand(entityType));
			}
		}

		return builder.ToString();
	}
}
