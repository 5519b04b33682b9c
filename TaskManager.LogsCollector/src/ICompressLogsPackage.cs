/*
 * Contract for turning a collected logs package into its compressed form.
 */
namespace TaskManager.LogsCollector;

internal interface ICompressLogsPackage
{
    ILogsPackage Compress(ILogsPackage package);
}
