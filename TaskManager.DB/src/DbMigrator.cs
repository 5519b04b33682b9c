/*
 * Applies DbUp migrations to a SQLite database in two passes, schema and data. Each pass is built
 * by its own factory and run through PerformUpgrade, which applies the caller's configuration,
 * throws on failure and then vacuums the database. The schema pass registers two SQL functions on
 * its open connection and lends that connection to DbUp, so schema scripts can call them. Both
 * functions derive a stable value from an MD5 hash of an id.
 */
using System.Security.Cryptography;
using DbUp;
using DbUp.Builder;
using DbUp.Engine;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace TaskManager.DB
{
    public class DbMigrator
    {
        /// <summary>
        /// Extra builder setup applied before every run; the two-argument constructor passes a
        /// no-op.
        /// </summary>
        private readonly Action<UpgradeEngineBuilder> _configureUpgrader;
        private readonly string _connectionString;
        private readonly ILogger _logger;

        public DbMigrator(string connectionString, ILogger logger)
            : this(connectionString, logger, b => { })
        {
        }

        public DbMigrator(string connectionString, ILogger logger, Action<UpgradeEngineBuilder> configureUpgrader)
        {
            _connectionString = connectionString;
            _logger = logger;
            _configureUpgrader = configureUpgrader;
        }

        public void PerformSchemaMigration()
        {
            // SQLite functions live only on the connection that registered them, so this
            // connection stays open through the whole upgrade.
            using var dbConnection = new SqliteConnection(_connectionString);
            dbConnection.Open();

            CreateApplicationDefinedFunctions(dbConnection);

            // Takes the already-open connection rather than the connection string, so the scripts
            // run where the functions exist.
            var upgrader = TaskManagerSchemaUpgraderBuilderFactory.Create(dbConnection);

            PerformUpgrade(upgrader);
        }

        public void PerformDataMigration()
        {
            // Gets only the connection string, so the functions from the schema pass are not
            // registered on the connections DbUp opens here.
            var upgrader = TaskManagerDataUpgraderBuilderFactory.Create(_connectionString);

            PerformUpgrade(upgrader);
        }

        private void PerformUpgrade(UpgradeEngineBuilder upgraderBuilder)
        {
            _configureUpgrader(upgraderBuilder);
            upgraderBuilder.LogScriptOutput();

            var result = upgraderBuilder.Build().PerformUpgrade();

            // A failed run throws the DbUp error before VACUUM, so optimization follows only
            // successful runs.
            if (!result.Successful)
                throw result.Error;

            _logger.LogDebug("Perform db optimization");

            try
            {
                // VACUUM runs on a fresh connection, and its failure is rethrown, so the caller
                // sees a failure even though the scripts were applied.
                using var dbConnection = new SqliteConnection(_connectionString);
                using var command = dbConnection.CreateCommand();
                dbConnection.Open();
                command.CommandText = "VACUUM;";
                command.ExecuteNonQuery();
                _logger.LogInformation("Db optimization finished");
            }
            catch(Exception ex)
            {
                _logger.LogCritical(ex, "Db optimization failed");
                throw;
            }
        }

        private void CreateApplicationDefinedFunctions(SqliteConnection dbConnection)
        {
            dbConnection.CreateFunction<string, bool, string>("getAvatarVariant",
                (userId, isVirtual) => MigrationAvatarVariantSelector.Select(userId, isVirtual));
            dbConnection.CreateFunction<string, string>("getWorkgroupAvatarColor",
                (workgroupId) => MigrationWorkgroupAvatarColorSelector.Select(workgroupId));
        }
    }

    public static class MigrationAvatarVariantSelector
    {
        private const int VariantsCount = 15;

        /// <summary>
        /// Вариант аватара
        ///
        /// MD5 захардкожен и не должен меняться
        /// </summary>
        public static string Select(string userId, bool isVirtual)
        {
            var hash64prefix = MD5.HashData(System.Text.Encoding.UTF8.GetBytes(userId))
                .Take(8)
                .ToArray();

            // Reversing on little-endian hosts makes ToInt64 read the bytes big-endian, so the
            // same id gives the same number on any platform.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(hash64prefix);

            long hash64 = Math.Abs(BitConverter.ToInt64(hash64prefix));

            // The remainder 0..14 is shifted to 1..15; for example hash64 = 37 gives 37 % 15 = 7,
            // so "8", or "8_v" for a virtual user.
            long variant = (hash64 % VariantsCount) + 1;

            string virtualUserPostfix = isVirtual ? "_v" : "";
            return $"{variant}{virtualUserPostfix}";
        }
    }

    public static class MigrationWorkgroupAvatarColorSelector
    {
        private static readonly string[] _availableAvatarColors =
        {
            "yellow", // жёлтый
            "green",  // зелёный
            "teal",   // бирюзовый
            "aqua",   // голубой
            "cornflower", // василёк
            "purple",   // фиолетовый
            "pink",   // розовый
            "rose",    // красный
        };

        /// <summary>
        /// Выбор цвета группы
        ///
        /// MD5 захардкожен и не должен меняться
        /// </summary>
        public static string Select(string workgroupId)
        {
            var hash64prefix = MD5.HashData(System.Text.Encoding.UTF8.GetBytes(workgroupId))
                .Take(8)
                .ToArray();

            if (BitConverter.IsLittleEndian)
                Array.Reverse(hash64prefix);

            long hash64 = Math.Abs(BitConverter.ToInt64(hash64prefix));

            // The index ranges over 0..7 for the eight colors; hash64 = 37 gives 37 % 8 = 5, which
            // is "purple".
            long color = hash64 % _availableAvatarColors.Length;
            return _availableAvatarColors[color];
        }
    }
}
