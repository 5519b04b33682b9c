/*
 * Lists the changelog entry types and maps a changelog type back to its view type.
 */
namespace TaskManager.Infrastructure.Commands.ViewsChangelog;

public interface IMaterializedViewChangelogTypesRepository
{
    IEnumerable<Type> GetChangelogEntryTypes();

    Type GetViewTypeByChangelogType(Type changelogType);
}
