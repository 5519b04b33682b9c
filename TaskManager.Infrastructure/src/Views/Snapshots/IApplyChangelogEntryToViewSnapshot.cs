/*
 * Declares how a single view changelog entry is applied to a view snapshot.
 */
using TaskManager.Infrastructure.Commands.ViewsChangelog;

namespace TaskManager.Infrastructure.Views.Snapshots;

public interface IApplyChangelogEntryToViewSnapshot
{
    void ApplyEntry(IViewSnapshot viewSnapshot, IViewChangelogEntry changelogEntry);
}
