/*
 * Produces the fetch phase result to use after a remote events fetch fails.
 */
namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

public interface IHandleFailedRemoteEventsFetch
{
    PhaseResult<StreamTypesRemoteChanges> Handle();
}
