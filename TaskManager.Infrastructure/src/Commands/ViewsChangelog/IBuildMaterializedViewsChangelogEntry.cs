/*
 * Builds an IViewChangelogEntry from an IEventsBasedView instance.
 */
namespace TaskManager.Infrastructure.Commands.ViewsChangelog;

public interface IBuildMaterializedViewsChangelogEntry
{
    IViewChangelogEntry BuildLogEntry(TaskManager.Common.ReadModel.IEventsBasedView view);
}
