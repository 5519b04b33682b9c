/*
 * Declares a parameterless builder that produces a MaterializedChangelogResetQuery instance.
 */
namespace TaskManager.Infrastructure.Synchronization.Views.Changelog;

public interface IBuildMaterializedChangelogResetQuery
{
    MaterializedChangelogResetQuery Build();
}
