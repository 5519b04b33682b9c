/*
 * Wraps an EF Core DbSet of queued commands. It offers sync and async save, a per-type mapped
 * table name lookup, and both dispose forms.
 */
namespace TaskManager.Infrastructure.Commands;

public interface ICommandsContext : IDisposable, IAsyncDisposable
{
    Microsoft.EntityFrameworkCore.DbSet<CommandsQueueEntity> CommandsQueue { get; }

    void Save();

    Task SaveAsync();

    string GetMappedTable<T>();
}
