/*
 * Contract for deleting leftover log packages beneath a given root folder.
 */
namespace TaskManager.LogsCollector.GarbageCollection;

public interface IRemoveOldPackages
{
    void Clean(string rootPath);
}
