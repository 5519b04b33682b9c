/*
 * Two outcomes of fetching stream heads: new changes were fetched, or the streams are already up
 * to date.
 */
namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.RemoteStreams;

public enum StreamHeadsFetchStatus
{
    FetchedNewChanges,
    UpToDate
}
