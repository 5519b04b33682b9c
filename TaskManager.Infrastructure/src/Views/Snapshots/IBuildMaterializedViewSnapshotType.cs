/*
 * Maps a view type, or a changelog type, to its corresponding snapshot Type.
 */
using System;

namespace TaskManager.Infrastructure.Views.Snapshots;

public interface IBuildMaterializedViewSnapshotType
{
    Type Build(Type viewType);
    Type BuildForChangelogType(Type changelogType);
}
