/*
 * Declares snapshot storage: look up the snapshot matching a changelog entry, then add, update or
 * delete snapshots.
 */
using TaskManager.Infrastructure.Commands.ViewsChangelog;

namespace TaskManager.Infrastructure.Views.Snapshots;

public interface IMaterializedViewsSnapshotsRepository
{
    IViewSnapshot GetSnapshotForChangelogEntry(IViewChangelogEntry changelogEntry);
    void Add(IViewSnapshot snapshot);
    void Update(IViewSnapshot snapshot);
    void Delete(IViewSnapshot snapshot);
}
