/*
 * Declares a builder of the SnapshotPredicate for a given view changelog entry.
 */
using TaskManager.Infrastructure.Commands.ViewsChangelog;

namespace TaskManager.Infrastructure.Views.Snapshots;

public interface IBuildSnapshotForChangelogPredicate
{
    SnapshotPredicate Build(IViewChangelogEntry changelogEntry);
}
