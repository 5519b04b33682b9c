/*
 * Maps a view Type to the Type of its changelog entry.
 */
namespace TaskManager.Infrastructure.Commands.ViewsChangelog;

public interface IBuildMaterializedViewChangelogType
{
    Type Build(Type viewType);
}
