/*
 * EF Core context for the commands queue table. It exposes saving and table name lookup through
 * ICommandsContext and adds a convention that turns off the RETURNING clause for every entity.
 */
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.Infrastructure.Commands;
using TaskManager.Local.Api.Infrastructure.DataAccess.Mappers.Commands;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

public class CommandsContext : DbContext, ICommandsContext
{
    public CommandsContext(DbContextOptions<CommandsContext> options) : base(options) { }

    public DbSet<CommandsQueueEntity> CommandsQueue => Set<CommandsQueueEntity>();

    public void Save()
    {
        SaveChanges();
    }

    public async Task SaveAsync()
    {
        await SaveChangesAsync();
    }

    /// <summary>
    /// T must be an entity type in this model, or FindEntityType returns null and the next call
    /// throws. A blank schema yields just the table name; otherwise schema "s" and table "t" give
    /// "s.t".
    /// </summary>
    public string GetMappedTable<T>()
    {
        IEntityType entity = Model.FindEntityType(typeof(T))!;
        var schema = entity.GetSchema();
        var table = entity.GetTableName();

        if (string.IsNullOrWhiteSpace(schema))
        {
            return table!;
        }

        return schema + '.' + table;
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.ApplyConfiguration(new CommandsQueueConfiguration());
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        base.ConfigureConventions(configurationBuilder);

        configurationBuilder.Conventions
            .Add(serviceProvider => new DoNotUseReturningClauseConvention());
    }
}
