/*
 * Read-only view of a logs package: its short name and its full name.
 */
namespace TaskManager.LogsCollector;

public interface ILogsPackage
{
    string Name { get; }

    string FullName { get; }
}
