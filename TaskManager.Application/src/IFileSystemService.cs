/*
 * Contract for file access: creating a directory if it is absent, running an action on a stream
 * opened for a file with given options, with or without a result, and deleting a file.
 */
namespace TaskManager.Application;

public interface IFileSystemService
{
    void CreateDirectoryIfNotExist(string directory);
    
    Task Execute(Func<Stream, Task> write , string fileName, FileStreamOptions options);

    Task<TResult> Execute<TResult>(Func<Stream, Task<TResult>> action, string fileName, FileStreamOptions options);

    void DeleteFile(string fileName);
}
