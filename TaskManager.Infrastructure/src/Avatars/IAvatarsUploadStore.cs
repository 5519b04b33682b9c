/*
 * Unlike the local cache store, SaveAsync takes no file name and returns a string. OpenRead and
 * Delete both work by file name.
 */
namespace TaskManager.Infrastructure.Avatars;

public interface IAvatarsUploadStore
{
    Task<string> SaveAsync(Stream stream);

    Stream OpenRead(string fileName);

    void Delete(string fileName);
}
