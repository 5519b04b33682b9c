using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.Extensions.Logging.Abstractions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.DB;
using TaskManager.Infrastructure.EF;
using TaskManager.Local.Api.Infrastructure.Attachments;
using TaskManager.Local.Api.Infrastructure.DataAccess;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Contexts;
using TaskManager.ReadModel.Inbox.Queries;
using TaskManager.ReadModel.Issues.Queries;
using TaskManager.ReadModel.Projects;
using TaskManager.ReadModel.Users;
using TaskManager.ReadModel.Workgroups;
using Xunit;

namespace TaskManager.Tests.Schema;

/// <summary>
/// Runs the read model queries through 010's read context, built as its DatabaseModule builds it,
/// on a database that 008's migrator made.
/// </summary>
public class ReadModelOnMigratedDatabaseTests : IDisposable
{
    private readonly string _dbPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():n}.db");
    private readonly MaterializedViewsReadContext _context;

    public ReadModelOnMigratedDatabaseTests()
    {
        var connectionString = $"Data Source={_dbPath};Pooling=False";
        new DbMigrator(connectionString, NullLogger.Instance).PerformSchemaMigration();

        ValueConverterSelectorRegistry.RegisterGenericConverter(typeof(Id<>), typeof(IdValueConverter<>));
        var options = new DbContextOptionsBuilder<MaterializedViewsReadContext>()
            .ReplaceService<IValueConverterSelector, ValueConverterSelectorRegistry>()
            .UseSqlite(connectionString)
            .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking)
            .Options;
        var profile = new UserProfile("u1", "Me", Path.GetTempPath(), connectionString, "", "", "", DateTime.MaxValue);
        _context = new MaterializedViewsReadContext(options, profile);
    }

    [Fact]
    public async Task Issues() =>
        await new IssuesGroupedByListQuery("u1", ["Today", "Later"]).ExecuteAsync(_context, new AttachmentThumbnailUrlGenerator());

    [Fact]
    public async Task Workgroups() => await new WorkgroupsListQuery().ExecuteAsync(_context);

    [Fact]
    public void Contexts() => new ContextsListQuery("u1").Execute(_context).ToList();

    [Fact]
    public async Task Collaborators() => await new CollaboratorsListQuery("a", "u1", 10).ExecuteAsync(_context);

    [Fact]
    public async Task Inbox() => await new InboxQuery("u1").ExecuteAsync(_context, new AttachmentThumbnailUrlGenerator());

    [Fact]
    public async Task Users() => await new UserKnownLanguagesQuery("u1").ExecuteAsync(_context);

    [Fact]
    public void Every_table_and_column_of_the_read_context_model_is_in_the_schema()
    {
        using var connection = new SqliteConnection($"Data Source={_dbPath};Pooling=False");
        connection.Open();
        var missing = new List<string>();
        foreach (var entity in _context.Model.GetEntityTypes())
        {
            var table = entity.GetTableName()!;
            using var command = connection.CreateCommand();
            command.CommandText = "select name from pragma_table_info($table)";
            command.Parameters.AddWithValue("$table", table);
            var columns = new HashSet<string>();
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    columns.Add(reader.GetString(0));
            var store = StoreObjectIdentifier.Table(table, entity.GetSchema());
            missing.AddRange(entity.GetProperties().Select(x => x.GetColumnName(store)!)
                .Where(x => !columns.Contains(x)).Select(x => $"{table}.{x}"));
        }

        Xunit.Assert.Empty(missing);
    }

    [Fact]
    public async Task Projects() => await new ProjectDetailsQuery("u1", "p1").ExecuteAsync(_context, new AttachmentThumbnailUrlGenerator());

    public void Dispose()
    {
        _context.Dispose();
        File.Delete(_dbPath);
    }
}
