/*
 * Names a snapshot table by keeping the entity's schema and prefixing its table name with
 * "snapshot_". For example, table "tasks" becomes "snapshot_tasks".
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.Infrastructure.EF;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

internal class LocalSnapshotTableNameConvention : ITableNameConvention
{
    public TableFullName GetChangelogTableName(IMutableEntityType entity)
    {
        var schema = entity.GetSchema();
        var tableName = "snapshot_" + entity.GetTableName();
        return new TableFullName
               {
                   Schema = schema,
                   TableName = tableName
               };
    }
}
