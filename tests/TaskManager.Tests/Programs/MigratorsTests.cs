/*
 * Runs each of the two schema migrators twice on a fresh SQLite file and reads the journal table
 * they keep. The user database migrator must apply every embedded script under
 * TaskManager.DB.Schema once, and the profiles migrator must create its four tables. In both cases
 * the second run leaves the journal rows unchanged, applied times included.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using TaskManager.DB;
using TaskManager.ProfilesDB;
using Xunit;

namespace TaskManager.Tests.Programs;

public class MigratorsTests : IDisposable
{
    private readonly string _dbPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():n}.db");

    /// <summary>
    /// Pooling=False releases the file when each connection is disposed, so Dispose can delete it.
    /// </summary>
    private string ConnectionString => $"Data Source={_dbPath};Pooling=False";

    [Fact]
    public void DbMigrator_RunsEveryEmbeddedSchemaScriptOnceOnNewFile_AndSecondRunAppliesNothing()
    {
        // The expected set is every manifest resource name starting with the schema prefix, sorted
        // for comparison.
        var schemaScripts = typeof(DbMigrator).Assembly.GetManifestResourceNames()
            .Where(x => x.StartsWith("TaskManager.DB.Schema")).OrderBy(x => x).ToList();
        Assert.NotEmpty(schemaScripts);

        new DbMigrator(ConnectionString, NullLogger.Instance).PerformSchemaMigration();
        var firstRun = Journal("dbo.SchemaVersion");

        new DbMigrator(ConnectionString, NullLogger.Instance).PerformSchemaMigration();

        Assert.Equal(schemaScripts, firstRun.Select(x => x.Name).OrderBy(x => x));
        // Comparing whole rows, Applied included, shows the second run neither added nor rewrote
        // any entry.
        Assert.Equal(firstRun, Journal("dbo.SchemaVersion"));
    }

    [Fact]
    public void ProfilesDbMigrator_CreatesProfilesTablesOnNewFile_AndSecondRunAppliesNothing()
    {
        new ProfilesDbMigrator(ConnectionString, NullLogger.Instance).PerformSchemaMigration();
        var firstRun = Journal("dbo.SchemaVersion");

        new ProfilesDbMigrator(ConnectionString, NullLogger.Instance).PerformSchemaMigration();

        Assert.NotEmpty(firstRun);
        Assert.Equal(firstRun, Journal("dbo.SchemaVersion"));
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "select count(*) from sqlite_master where type = 'table' and name in " +
                              "('profiles', 'application_schema', 'logs_shipment', 'profiles_destruction_requests')";
        // SQLite returns count(*) as a 64-bit integer, so 4L is compared, meaning all four named
        // tables exist.
        Assert.Equal(4L, command.ExecuteScalar());
    }

    /// <summary>
    /// Reads ScriptName and Applied as strings from the bracketed table name, in the order SQLite
    /// returns them.
    /// </summary>
    private List<(string Name, string Applied)> Journal(string table)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = $"select ScriptName, Applied from [{table}]";
        using var reader = command.ExecuteReader();
        var rows = new List<(string, string)>();
        while (reader.Read())
            rows.Add((reader.GetString(0), reader.GetString(1)));
        return rows;
    }

    public void Dispose() => File.Delete(_dbPath);
}
