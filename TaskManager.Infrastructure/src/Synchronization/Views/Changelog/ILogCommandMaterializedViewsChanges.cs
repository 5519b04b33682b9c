using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Synchronization.Views.Changelog;

/// <summary>
/// Logs changes produced by commands to the View container
/// </summary>
public interface ILogCommandMaterializedViewsChanges
{
    void LogChanges(ICommand command);
}
