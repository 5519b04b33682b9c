using Autofac;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using TaskManager.Application;
using TaskManager.DB;
using TaskManager.Local.Api.Infrastructure.DataAccess;
using TaskManager.Local.Api.Infrastructure.DI;

namespace TaskManager.Tests.Schema;

/// <summary>
/// A user database that the DB migrator made in a temp file, with the local API's DatabaseModule and
/// ReadModelModule registered over it for the user u1: the write and read contexts and the read
/// model (IReadModel) as the program builds them.
/// </summary>
public sealed class MigratedUserDatabase : IDisposable
{
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():n}.db");

    public MigratedUserDatabase()
    {
        var connectionString = $"Data Source={_path};Pooling=False";
        new DbMigrator(connectionString, NullLogger.Instance).PerformSchemaMigration();
        Profile = new UserProfile("u1", "Me", Path.GetTempPath(), connectionString, "", "", "", DateTime.MaxValue);

        var builder = new ContainerBuilder();
        builder.RegisterModule<DatabaseModule>();
        builder.RegisterModule<ReadModelModule>();
        builder.RegisterInstance(Profile);
        builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();
        Container = builder.Build();
    }

    public UserProfile Profile { get; }

    public IContainer Container { get; }

    /// <summary>Adds the rows through the write context of a new scope and saves them.</summary>
    public void Write(params object[] rows)
    {
        using var scope = Container.BeginLifetimeScope();
        var context = scope.Resolve<MaterializedViewsContext>();
        context.AddRange(rows);
        context.SaveChanges();
    }

    public void Dispose()
    {
        Container.Dispose();
        File.Delete(_path);
    }
}
