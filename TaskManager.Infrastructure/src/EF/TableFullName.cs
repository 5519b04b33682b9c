/*
 * Holds a schema name and a table name as one mutable value.
 */
namespace TaskManager.Infrastructure.EF;

public struct TableFullName
{
	public string Schema { get; set; }

	public string TableName { get; set; }
}
