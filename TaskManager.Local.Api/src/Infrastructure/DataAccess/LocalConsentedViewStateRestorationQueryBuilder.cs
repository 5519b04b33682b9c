/*
 * Builds the SQLite batches that restore materialized views to their state before a set of
 * not-consented commands. For each view, BuildViewRestorationCommand emits a DELETE of every row
 * whose key appears in the changelog for those commands. It then emits an INSERT that copies those
 * keys' rows back from the snapshot table. BuildQuery wraps the per-view batches with two cached
 * statements: one creates the not_consented_commands temp table and one fills it. The nested
 * query's Execute creates and fills the table before running the batches in order on one
 * transaction, because every batch joins to it.
 */
using System.Data;
using System.Text;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Commands.ViewsChangelog;
using TaskManager.Infrastructure.Views.Snapshots;
using TaskManager.Common;
using TaskManager.Infrastructure.Sql;
using TaskManager.Infrastructure.Synchronization.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

public class LocalConsentedViewStateRestorationQueryBuilder : ConsentedViewStateRestorationQueryBuilder
{
    // Caching the query texts here is possible because there is only one instance of the database (sqlite) accessible
    // and it's schema cannot be permanently changed during the application session
    private static string TempTableInitializationQuery;
    /// <summary>
    /// Shared statically by all instances. Neither text depends on the model, so it is built once
    /// and reused.
    /// </summary>
    private static string FillTempTableQuery;

    public LocalConsentedViewStateRestorationQueryBuilder(MaterializedViewsContext context,
        IBuildMaterializedViewChangelogType changelogTypeBuilder,
        IBuildMaterializedViewSnapshotType snapshotTypeBuilder) :
        base(context.Model, changelogTypeBuilder, snapshotTypeBuilder)
    {
    }

    protected override IConsentedViewStateRestorationQuery BuildQuery(IEnumerable<ICommand> commands,
        IEnumerable<string> queryBatches)
    {
        if (TempTableInitializationQuery == null)
        {
            // Built only while the field is still null, on the first BuildQuery call.
            TempTableInitializationQuery = BuildNonConsentedCommandsTempTable();
        }

        if (FillTempTableQuery == null)
        {
            FillTempTableQuery = BuildFillCommandsTempTableBatch();
        }

        return new LocalConsentedViewStateRestorationQuery(TempTableInitializationQuery,
            FillTempTableQuery,
            queryBatches,
            commands);
    }

    /// <summary>
    /// Dropping first gives each run an empty table on this connection. Id is the primary key, so a
    /// repeated CommandId makes the fill fail.
    /// </summary>
    private string BuildNonConsentedCommandsTempTable()
    {
        var builder = new StringBuilder();
        builder.AppendLine("DROP TABLE IF EXISTS not_consented_commands;");
        builder.AppendLine("CREATE TEMP TABLE IF NOT EXISTS not_consented_commands (");
        builder.AppendLine("    Id BIGINT PRIMARY KEY");
        builder.AppendLine(");");

        return builder.ToString();
    }

    private string BuildFillCommandsTempTableBatch()
    {
        // Execute passes a list of parameter objects, so Dapper runs this insert once per command.
        return $"INSERT INTO not_consented_commands(Id) VALUES(@CommandId)";
    }

    /// <summary>
    /// The delete is emitted ahead of the insert, so restored snapshot rows are not added alongside
    /// rows with the same key that are still in the view.
    /// </summary>
    protected override void BuildViewRestorationCommand(StringBuilder queryBuilder,
        IEntityType viewEntity,
        IEntityType changelogEntity,
        IEntityType snapshotEntity)
    {
        string viewTableName = GetFullTableName(viewEntity);
        string changelogTableName = GetFullTableName(changelogEntity);
        string snapshotTableName = GetFullTableName(snapshotEntity);
        // The primary key columns of the view, with OwnerUserId always included.
        string[] primaryKeyColumns = GetPrimaryKeyColumnsNames(viewEntity);
        BuildAffectedViewsDeletionPart(queryBuilder, viewTableName, primaryKeyColumns, changelogTableName);
        queryBuilder.AppendLine();
        BuildRestoreViewsFromSnapshotsPart(queryBuilder,
            viewTableName,
            snapshotTableName,
            changelogTableName,
            primaryKeyColumns,
            viewEntity);
    }

    /// <summary>
    /// Removes a view row when the correlated EXISTS finds a changelog group for its key. Changelog
    /// rows from not-consented commands are grouped by key, and HAVING keeps the group equal to the
    /// outer row. For example, with key (Id, OwnerUserId), a changelog row (A, U) written by a
    /// command in the temp table removes view row (A, U).
    /// </summary>
    private void BuildAffectedViewsDeletionPart(StringBuilder queryBuilder,
        string viewTableName,
        string[] primaryKeyColumns,
        string changelogTableName)
    {
        queryBuilder.AppendLine("DELETE");
        queryBuilder.AppendLine($"FROM {viewTableName}");
        queryBuilder.AppendLine("WHERE Exists(");
        queryBuilder.AppendLine($"              SELECT {GetAliasedColumnsList("cl", primaryKeyColumns)}");
        queryBuilder.AppendLine($"              FROM {changelogTableName} cl");
        queryBuilder.AppendLine("                       JOIN not_consented_commands cq ON cl.CommandId = cq.Id");
        // Grouping collapses several changelog entries for the same key into one group, so HAVING
        // sees each affected key once.
        queryBuilder.AppendLine($"              GROUP BY {GetAliasedColumnsList("cl", primaryKeyColumns)}");
        AppendJoinViewAndChangelog(queryBuilder,
            viewTableName,
            primaryKeyColumns);
        queryBuilder.AppendLine(");");
    }

    /// <summary>
    /// Reinserts every mapped column of the view from the snapshot rows whose key matches one of
    /// the distinct affected keys. An affected key with no snapshot row stays deleted.
    /// </summary>
    private void BuildRestoreViewsFromSnapshotsPart(StringBuilder queryBuilder,
        string viewTableName,
        string snapshotTableName,
        string changelogTableName,
        string[] primaryKeyColumns,
        IEntityType viewEntity)
    {
        // For example, keys [Id, OwnerUserId] give "s.Id = afs.Id" and "s.OwnerUserId =
        // afs.OwnerUserId", which are joined with AND.
        IEnumerable<string> primaryKeyJoinConditions = primaryKeyColumns.Select(column => $"s.{column} = afs.{column}");
        IEnumerable<string> columns = BuildColumnsList(viewEntity);

        queryBuilder.AppendLine($"INSERT INTO {viewTableName}({string.Join(", ", columns)})");
        // The names come back already double-quoted, so the result reads like s."Name".
        queryBuilder.AppendLine($"SELECT {GetAliasedColumnsList("s", columns)}");
        queryBuilder.AppendLine($"FROM {snapshotTableName} s");
        queryBuilder.AppendLine("         JOIN (");
        queryBuilder.AppendLine($"            SELECT {GetAliasedColumnsList("cl", primaryKeyColumns)}");
        queryBuilder.AppendLine($"            FROM {changelogTableName} cl");
        queryBuilder.AppendLine("                     JOIN not_consented_commands cq ON cl.CommandId = cq.Id");
        queryBuilder.AppendLine($"            GROUP BY {GetAliasedColumnsList("cl", primaryKeyColumns)}");
        queryBuilder.AppendLine($"        ) afs ON {string.Join(" AND ", primaryKeyJoinConditions)}");
    }

    /// <summary>
    /// Yields each property's column name in double quotes, in the order GetProperties returns
    /// them. An entity with no properties yields one empty string.
    /// </summary>
    private IEnumerable<string> BuildColumnsList(IEntityType entityType)
    {
        IEnumerable<IProperty> properties = entityType.GetProperties();
        IProperty first = properties.FirstOrDefault();
        if (first == null)
        {
            yield return string.Empty;
            yield break;
        }

        yield return "\"" + first.GetColumnName() + "\"";

        foreach (IProperty property in properties.Skip(1))
        {
            yield return "\"" + property.GetColumnName() + "\"";
        }
    }

    /// <summary>
    /// A HashSet keeps a column shared by several keys from appearing twice. OwnerUserId is added
    /// when the key lacks it, so a key {Id} becomes [Id, OwnerUserId] and all matching is also by
    /// owner.
    /// </summary>
    private string[] GetPrimaryKeyColumnsNames(IEntityType viewEntity)
    {
        var columns = new HashSet<string>();
        foreach (IKey key in viewEntity.GetKeys())
        {
            if (key.IsPrimaryKey())
            {
                foreach (IProperty keyProperty in key.Properties)
                {
                    columns.Add(keyProperty.GetColumnName());
                }
            }
        }

        if (!columns.Contains("OwnerUserId"))
        {
            columns.Add("OwnerUserId");
        }

        return columns.ToArray();
    }

    private void AppendJoinViewAndChangelog(StringBuilder queryBuilder,
        string viewTableName,
        string[] primaryKeyColumns)
    {
        // For example, keys [Id, OwnerUserId] on table v give "cl.Id = v.Id AND cl.OwnerUserId =
        // v.OwnerUserId". This ties the grouped changelog rows to the outer view row.
        IEnumerable<string> primaryKeyJoinConditions =
            primaryKeyColumns.Select(column => $"cl.{column} = {viewTableName}.{column}");

        // There should be no NULL key values in the view, as the update operation fails for these key values
        // https://www.sqlite.org/faq.html#q25
        // 15.   INSERT or REPLACE: A constraint violation might cause an abort of the current statement but the script continues.
        string havingClause = string.Join(Environment.NewLine + "                 AND ", primaryKeyJoinConditions);
        queryBuilder.Append("              HAVING ");
        queryBuilder.AppendLine(havingClause);
    }

    private string GetFullTableName(IEntityType viewEntity)
    {
        // A non-null schema gives "schema.table"; otherwise the bare table name is used.
        string schema = viewEntity.GetSchema();
        string tableName = viewEntity.GetTableName();
        if (schema != null)
        {
            return schema + "." + tableName;
        }

        return tableName;
    }

    private string GetAliasedColumnsList(string alias, IEnumerable<string> columns)
    {
        // Prefixes every column with the alias and joins them with commas: ("cl", [Id,
        // OwnerUserId]) gives "cl.Id, cl.OwnerUserId".
        return string.Join(", ", columns.Select(x => $"{alias}.{x}"));
    }

    private class LocalConsentedViewStateRestorationQuery : IConsentedViewStateRestorationQuery, IProvideSqlText
    {
        private readonly string _commandsTableInitializationQuery;
        private readonly string _fillCommandsQuery;
        private readonly IEnumerable<ICommand> _commands;
        private readonly IEnumerable<string> _queryTexts;

        public LocalConsentedViewStateRestorationQuery(string commandsTableInitializationQuery,
            string fillCommandsQuery,
            IEnumerable<string> queryTexts,
            IEnumerable<ICommand> commands)
        {
            _commandsTableInitializationQuery = commandsTableInitializationQuery;
            _fillCommandsQuery = fillCommandsQuery;
            _commands = commands;
            _queryTexts = queryTexts;
        }

        /// <summary>
        /// The temp table must exist and hold the command ids before any batch runs. The batches
        /// then run one by one in the given order, inside the caller's transaction.
        /// </summary>
        public void Execute(IDbConnection db, IDbTransaction transaction)
        {
            // Fill temp DB table with not consented event commands ids
            db.Execute(_commandsTableInitializationQuery, transaction: transaction);
            db.Execute(_fillCommandsQuery,
                _commands.Select(x => new { x.CommandId })
                    .ToList(),
                transaction);
            foreach (var queryText in _queryTexts)
            {
                db.Execute(queryText, transaction: transaction);
            }
        }

        public string GetSqlText()
        {
            var builder = new StringBuilder();
            builder.AppendLine(_commandsTableInitializationQuery);
            builder.AppendLine(_fillCommandsQuery);
            foreach (var queryText in _queryTexts)
            {
                builder.AppendLine("-- ###### BEGIN QUERY BATCH ######");
                builder.AppendLine(queryText);
                builder.AppendLine("-- ###### END OF QUERY BATCH ######");
            }

            return builder.ToString();
        }
    }
}
