/*
 * Builds the DbUp engine for schema scripts selected by the ".Schema" resource-name prefix,
 * journaled in a table separate from the data pass and run in one transaction.
 */
using DbUp;
using DbUp.Sqlite;
using DbUp.Builder;
using System.Data;
using System.Reflection;
using DbUp.Sqlite.Helpers;

namespace TaskManager.DB
{
    public class TaskManagerSchemaUpgraderBuilderFactory
    {
        public static UpgradeEngineBuilder Create(IDbConnection dbConnection)
        {
            // SharedConnection makes DbUp use the caller's open connection, where the custom
            // functions are registered, instead of opening its own; commands time out after ten
            // minutes.
            var upgrader = DeployChanges.To
                .SqliteDatabase(new SharedConnection(dbConnection))
                .WithScriptsEmbeddedInAssembly(typeof(TaskManagerSchemaUpgraderBuilderFactory).Assembly,
                    name => name.StartsWith(typeof(TaskManagerSchemaUpgraderBuilderFactory).Namespace + ".Schema"))
                .WithExecutionTimeout(TimeSpan.FromMinutes(10));

            upgrader.Configure(c =>
                c.Journal = new SqliteTableJournal(() => c.ConnectionManager, () => c.Log, "dbo.SchemaVersion"));

            return upgrader.WithTransaction();
        }
    }
}
