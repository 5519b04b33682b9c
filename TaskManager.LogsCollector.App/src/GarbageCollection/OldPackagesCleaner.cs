/*
 * Empties the logs-collector folder under the given root by deleting its files and then its
 * subfolders with their contents; if that folder is absent, nothing happens.
 */
using System.IO;

namespace TaskManager.LogsCollector.GarbageCollection;

internal class OldPackagesCleaner : IRemoveOldPackages
{
    public void Clean(string rootPath)
    {
        var createdLogsDirectory = Path.Join(rootPath, "logs-collector");
        var created = new DirectoryInfo(createdLogsDirectory);
        if (!created.Exists)
        {
            return;
        }

        foreach (var file in created.EnumerateFiles())
        {
            // Each deletion is tried on its own, so an entry that cannot be deleted is skipped and
            // the rest are still removed.
            try
            {
                file.Delete();
            }
            catch
            {
                // Do nothing
            }
        }

        foreach (var directory in created.EnumerateDirectories())
        {
            try
            {
                directory.Delete(true);
            }
            catch
            {
                // Do nothing
            }

        }
    }
}
