/*
 * Builds the DbUp engine for data scripts, which are embedded resources whose names start with the
 * namespace followed by ".Data". They are journaled in their own table, so data and schema
 * histories are tracked separately.
 */
using DbUp;
using DbUp.Sqlite;
using DbUp.Builder;
using System.Reflection;
using DbUp.Sqlite.Helpers;

namespace TaskManager.DB
{
    public class TaskManagerDataUpgraderBuilderFactory
    {
        public static UpgradeEngineBuilder Create(string connectionString)
        {
            var upgrader = DeployChanges.To
                .SqliteDatabase(connectionString)
                .WithScriptsEmbeddedInAssembly(typeof(TaskManagerSchemaUpgraderBuilderFactory).Assembly,
                    name => name.StartsWith(typeof(TaskManagerSchemaUpgraderBuilderFactory).Namespace + ".Data"));

            upgrader.Configure(c =>
                c.Journal = new SqliteTableJournal(() => c.ConnectionManager, () => c.Log, "dbo.DataVersion"));

            // WithTransaction runs the scripts in one transaction, so a failure rolls back the
            // whole batch.
            return upgrader.WithTransaction();
        }
    }
}
