/*
 * Supplies SQL statement text as a string.
 */
namespace TaskManager.Infrastructure.Sql;

public interface IProvideSqlText
{
    string GetSqlText();
}
