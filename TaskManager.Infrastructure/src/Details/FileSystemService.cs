/*
 * Puts file-system calls behind IFileSystemService: creating directories, deleting files, and
 * running asynchronous callbacks against a FileStream opened with options the caller supplies.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Details;

internal class FileSystemService : IFileSystemService
{
    public void CreateDirectoryIfNotExist(string directory)
    {
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }

    public async Task Execute(
        Func<Stream, Task> action,
        string fileName,
        FileStreamOptions options)
    {
        // The stream is disposed once the awaited callback completes, so the callback must not use
        // it after its returned task finishes.
        await using var fsSource = new FileStream(fileName, options);
        await action(fsSource);
    }

    public async Task<TResult> Execute<TResult>(
        Func<Stream, Task<TResult>> action,
        string fileName,
        FileStreamOptions options)
    {
        // The result is awaited before disposal, so the callback can read the stream fully.
        await using var fileStream = new FileStream(fileName, options);
        return await action(fileStream);
    }

    public void DeleteFile(string fileName)
    {
        File.Delete(fileName);
    }
}
