/*
 * Derives a changelog TableFullName from an EF Core mutable entity type while the model is being
 * built.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore.Metadata;

namespace TaskManager.Infrastructure.EF;

public interface ITableNameConvention
{
    TableFullName GetChangelogTableName(IMutableEntityType entityType);
}
