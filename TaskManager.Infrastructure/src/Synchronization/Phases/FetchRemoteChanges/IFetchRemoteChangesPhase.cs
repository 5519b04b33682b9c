/*
 * Fetch phase that returns remote changes grouped by stream type for a given context.
 */
namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

public interface IFetchRemoteChangesPhase
{
    PhaseResult<StreamTypesRemoteChanges> Execute(StateSynchronizationContext context);
}
