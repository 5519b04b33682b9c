/*
 * Failed-fetch handler that does nothing and returns null in place of a phase result.
 */
namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges
{
    public class NoOpFailedRemoteEventsFetchHandler : IHandleFailedRemoteEventsFetch
    {
        public PhaseResult<StreamTypesRemoteChanges> Handle()
        {
            return null;
        }
    }
}
