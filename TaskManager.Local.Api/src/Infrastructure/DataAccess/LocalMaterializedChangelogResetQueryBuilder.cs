/*
 * Supplies the local SQL for resetting materialized changelog tables. For each entity type of the
 * views model it emits an unconditional DELETE, qualifying the table with its schema when one is
 * set, e.g. schema "main" and table "x" give "DELETE FROM main.x;". The statements take no
 * parameters, so one shared empty object serves as their parameter set.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.Infrastructure.Synchronization.Views.Changelog;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

internal class LocalMaterializedChangelogResetQueryBuilder : MaterializedChangelogResetQueryBuilder
{
    public LocalMaterializedChangelogResetQueryBuilder(MaterializedViewsContext context)
        : base(context.Model)
    {
    }

    private static readonly object EmptyQueryParameters = new();

    protected override string BuildChangelogTypeTableResetCommand(IEntityType entityType)
    {
        var schema = entityType.GetSchema();
        var tableName = entityType.GetTableName();
        var fullName = string.IsNullOrEmpty(schema)
                           ? tableName
                           : string.Concat(schema, ".", tableName);
        return $"DELETE FROM {fullName};";
    }

    protected override object BuildResetQueryParameters()
    {
        return EmptyQueryParameters;
    }
}
