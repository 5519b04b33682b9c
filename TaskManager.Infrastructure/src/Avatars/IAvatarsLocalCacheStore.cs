/*
 * Saves a stream asynchronously under a caller-chosen file name and opens a read stream by that
 * name.
 */
namespace TaskManager.Infrastructure.Avatars;

public interface IAvatarsLocalCacheStore
{
    Task SaveAsync(Stream stream, string fileName);

    Stream OpenRead(string fileName);
}
