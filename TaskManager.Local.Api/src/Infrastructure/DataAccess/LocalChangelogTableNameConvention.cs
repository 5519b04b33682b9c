/*
 * Names a view's changelog table by putting changelog_ before its table name and keeping its
 * schema, so a table issues maps to changelog_issues in the same schema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.Infrastructure.EF;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

internal class LocalChangelogTableNameConvention : ITableNameConvention
{
    public TableFullName GetChangelogTableName(IMutableEntityType entity)
    {
        var schema = entity.GetSchema();
        var table = "changelog_" + entity.GetTableName();

        return new TableFullName { Schema = schema, TableName = table };
    }
}
