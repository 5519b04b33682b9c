/*
 * Runs the embedded schema scripts against a SQLite database through a DbUp upgrade engine, then
 * compacts the database file with VACUUM. The caller's delegate is applied to the builder before
 * script logging and the build, so callers can add options such as console logging. A failed
 * upgrade throws the engine's error and skips VACUUM. A failed VACUUM is logged as critical and
 * rethrown.
 */
using System;
using DbUp;
using DbUp.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace TaskManager.ProfilesDB
{
    public class ProfilesDbMigrator
    {
        private readonly Action<UpgradeEngineBuilder> _configureUpgrader;
        private readonly string _connectionString;
        private readonly ILogger _logger;

        /// <summary>
        /// Passes a no-op delegate, so the engine keeps only the factory's settings.
        /// </summary>
        public ProfilesDbMigrator(string connectionString, ILogger logger)
            : this(connectionString, logger, b => { })
        {
        }

        public ProfilesDbMigrator(string connectionString, ILogger logger, Action<UpgradeEngineBuilder> configureUpgrader)
        {
            _connectionString = connectionString;
            _logger = logger;
            _configureUpgrader = configureUpgrader;
        }

        public void PerformSchemaMigration()
        {
            var builder = TaskManagerSchemaUpgraderBuilderFactory.Create(_connectionString);
            PerformUpgrade(builder);
        }

        private void PerformUpgrade(UpgradeEngineBuilder upgraderBuilder)
        {
            // The delegate runs before Build, so anything it adds becomes part of the engine.
            _configureUpgrader(upgraderBuilder);
            upgraderBuilder.LogScriptOutput();

            var result = upgraderBuilder.Build().PerformUpgrade();

            // Stopping here means VACUUM runs only after every pending script has succeeded.
            if (!result.Successful)
                throw result.Error;

            _logger.LogDebug("Perform db optimization");

            try
            {
                // VACUUM uses its own connection, outside the engine's transaction, because SQLite
                // refuses VACUUM inside a transaction.
                using (var connection = new SqliteConnection(_connectionString))
                using (var command = connection.CreateCommand())
                {
                    connection.Open();
                    command.CommandText = "VACUUM;";
                    command.ExecuteNonQuery();
                }

                _logger.LogInformation("Db optimization finished");
            }
            catch (Exception e)
            {
                _logger.LogCritical(e, "Db optimization failed");
                throw;
            }
        }
    }
}
