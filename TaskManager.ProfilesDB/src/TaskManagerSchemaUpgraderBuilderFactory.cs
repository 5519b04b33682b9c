/*
 * Builds a SQLite DbUp engine that runs the embedded scripts whose resource names start with
 * TaskManager.ProfilesDB.Schema. It records applied scripts in the "dbo.SchemaVersion" table.
 */
using System;
using DbUp;
using DbUp.Builder;
using DbUp.Sqlite;

namespace TaskManager.ProfilesDB
{
    public class TaskManagerSchemaUpgraderBuilderFactory
    {
        public static UpgradeEngineBuilder Create(string connectionString)
        {
            var builder = DeployChanges.To
                .SqliteDatabase(connectionString)
                .WithScriptsEmbeddedInAssembly(typeof(TaskManagerSchemaUpgraderBuilderFactory).Assembly, name => name.StartsWith("TaskManager.ProfilesDB.Schema"));

            builder.Configure(c =>
            {
                // The lambdas read the configuration's connection manager and log each time they
                // are called.
                c.Journal = new SqliteTableJournal(() => c.ConnectionManager, () => c.Log, "dbo.SchemaVersion");
            });

            // Runs all pending scripts in one transaction, so a failing script rolls back the
            // whole batch.
            return builder.WithTransaction();
        }
    }
}
