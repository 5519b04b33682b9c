/*
 * Contract for building a named logs package from files under a root directory.
 */
namespace TaskManager.LogsCollector;

public interface IBuildLogsPackage
{
    ILogsPackage Build(
        string rootPath,
        string packageName,
        string userProfileBasePath = null);
}
