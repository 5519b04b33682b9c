/*
 * Builds the SQL that copies a command's changelog rows into the materialized view tables of the
 * local database. For one view entity, the changelog application text deletes every row named in
 * the changelog for @commandId and then inserts the rows marked 'Upsert'. The batches are wrapped
 * in ApplyCommandsChangelogQuery, which runs each batch once per command inside the caller's
 * transaction.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Commands.ViewsChangelog;
using TaskManager.Infrastructure.Sql;
using TaskManager.Infrastructure.Synchronization.Views.Changelog;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

public class LocalApplyCommandsChangelogQueryBuilder : ApplyCommandsChangelogQueryBuilder
{
    public LocalApplyCommandsChangelogQueryBuilder(
        MaterializedViewsContext context,
        IBuildMaterializedViewChangelogType changelogTypeBuilder
    ) : base(context.Model, changelogTypeBuilder) { }

    protected override IApplyCommandsChangelogQuery BuildQuery(
        IEnumerable<string> queryBatches,
        IEnumerable<ICommand> commands
    )
    {
        return new ApplyCommandsChangelogQuery(queryBatches, commands);
    }

    protected override void BuildChangelogApplicationQueryText(
        StringBuilder builder,
        IEntityType entityType,
        IEntityType changelogEntityType
    )
    {
        var columns = BuildColumnsList(entityType);
        var tableName = GetFullTableName(entityType);
        var changelogTableName = GetFullTableName(changelogEntityType);
        var pkColumnsNames = GetPrimaryKeyColumnsNames(entityType);

        // Deleting first clears both removed rows and the old versions of updated rows, matched on
        // the key columns plus OwnerUserId, so the insert below does not collide with keys already
        // present.
        builder.AppendLine("DELETE");
        builder.Append("FROM ");
        builder.AppendLine(tableName);
        builder.AppendLine("WHERE EXISTS(");
        builder.AppendLine("              SELECT 1");
        builder.Append("              FROM ");
        builder.Append(changelogTableName);
        builder.AppendLine(" cl");
        builder.AppendLine("              WHERE cl.CommandId = @commandId");

        // Each key column adds one correlated condition; with key Id and table t this writes AND
        // cl.Id = t.Id and AND cl.OwnerUserId = t.OwnerUserId.
        foreach (var pkColName in pkColumnsNames)
        {
            builder.Append("                AND cl.");
            builder.Append(pkColName);
            builder.Append(" = ");
            builder.Append(tableName);
            builder.Append('.');
            builder.AppendLine(pkColName);
        }

        builder.AppendLine("          );");
        builder.AppendLine();

        // Only 'Upsert' rows are reinserted; rows with any other reason for this command only take
        // part in the delete above. The same column list is used on both sides, so the changelog
        // table must carry every column of the view table.
        builder.Append("INSERT INTO ");
        builder.Append(tableName);
        builder.Append(" (");
        builder.Append(columns);
        builder.Append(')');
        builder.AppendLine();

        builder.Append("SELECT ");
        builder.Append(columns);
        builder.AppendLine();

        builder.Append("FROM ");
        builder.AppendLine(changelogTableName);
        builder.AppendLine("WHERE CommandId = @commandId");
        builder.AppendLine("  AND ChangeReason = 'Upsert';");
    }

    /// <summary>
    /// Adds the schema prefix only when the schema is not null; otherwise the bare table name is
    /// returned.
    /// </summary>
    private string GetFullTableName(IEntityType viewEntity)
    {
        var schema = viewEntity.GetSchema();
        var name = viewEntity.GetTableName();

        if (schema != null)
        {
            return schema + '.' + name;
        }

        return name!;
    }

    /// <summary>
    /// Lists every property's column name in double quotes, comma separated, so Id and Title give
    /// "Id", "Title"; an entity with no properties yields an empty string.
    /// </summary>
    private string BuildColumnsList(IEntityType entityType)
    {
        var props = entityType.GetProperties();

        var firstProperty = props.FirstOrDefault();

        if (firstProperty == null)
        {
            return string.Empty;
        }

        var builder = new StringBuilder();

        builder.Append('\"');
        builder.Append(firstProperty.GetColumnName());
        builder.Append('\"');

        foreach (var prop in props.Skip(1))
        {
            builder.Append(", ");
            builder.Append('\"');
            builder.Append(prop.GetColumnName());
            builder.Append('\"');
        }

        return builder.ToString();
    }

    private string[] GetPrimaryKeyColumnsNames(IEntityType viewEntity)
    {
        var names = new HashSet<string>();

        foreach (var key in viewEntity.GetKeys())
        {
            if (key.IsPrimaryKey())
            {
                foreach (var prop in key.Properties)
                {
                    names.Add(prop.GetColumnName());
                }
            }
        }

        // OwnerUserId is always added, so rows match per owner, and both tables need that column.
        // The set drops duplicates, so a key that already includes it adds nothing.
        if (names.Contains("OwnerUserId") == false)
        {
            names.Add("OwnerUserId");
        }

        return names.ToArray();
    }

    private class ApplyCommandsChangelogQuery : IApplyCommandsChangelogQuery, IProvideSqlText
    {
        private readonly IEnumerable<string> _queryBatches;
        private readonly IEnumerable<ICommand> _commands;

        public ApplyCommandsChangelogQuery(IEnumerable<string> queryBatches, IEnumerable<ICommand> commands)
        {
            _queryBatches = queryBatches;
            _commands = commands;
        }

        public void Execute(IDbConnection db, IDbTransaction transaction)
        {
            if (_commands.Any() == false)
            {
                return;
            }

            foreach (var command in _commands)
            {
                foreach (var query in _queryBatches)
                {
                    db.Execute(query, new { commandId = command.CommandId }, transaction);
                }
            }
        }

        /// <summary>
        /// Returns the batch text framed by marker comments; parameters stay as placeholders.
        /// </summary>
        public string GetSqlText()
        {
            var builder = new StringBuilder();

            foreach (var query in _queryBatches)
            {
                builder.AppendLine("-- ###### BEGIN QUERY BATCH ######");
                builder.AppendLine(query);
                builder.AppendLine("-- ###### END OF QUERY BATCH ######");
            }

            return builder.ToString();
        }
    }
}
